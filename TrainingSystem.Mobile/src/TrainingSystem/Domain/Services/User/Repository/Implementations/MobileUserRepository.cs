using Common.Cache.Interfaces;
using Common.Configuration;
using Common.Error;
using Common.Error.Exceptions;
using Common.Notification;
using Common.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.User.Repository.Interfaces;
using static TrainingSystem.Domain.Services.User.UserServiceConstants;



namespace TrainingSystem.Domain.Services.User.Repository.Implementations
{
    /// <summary>
    /// Pass through user repository that caches results and falls back to the cache when an item is not found.
    /// </summary>
    /// <seealso cref="BaseUserRepository" />
    public class MobileUserRepository : BaseUserRepository
    {
        /// <summary>
        /// Both fields are set once in the constructor and checked there; every cached call below
        /// reads and writes through the same cache.
        /// </summary>
        ICache cache;
        IUserRepository passThruApiRepo;

        /// <summary>
        /// Initializes a new instance of the <see cref="MobileUserRepository"/> class.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <param name="passThruAPIRepository">The pass through API repo.</param>
        public MobileUserRepository(
            ICache cache,
            IUserRepository passThruAPIRepository)
        {
            // Both fields are assigned before ValidateArgs runs, because the validation reads the
            // fields, not the parameters.
            this.cache = cache;
            this.passThruApiRepo = passThruAPIRepository;

            ValidateArgs();
        }

        /// <summary>
        /// Reports the repository as healthy.
        /// </summary>
        public override Task<ConfigurationConstants.HealthCheckEnum> HealthCheckAsync()
        {
            return Task.FromResult(ConfigurationConstants.HealthCheckEnum.Success);
        }



        /// <summary>
        /// Gets the current user as of the current Id
        /// </summary>
        public override AuthUser GetCurrentUser(string currentUserId)
        {
            AuthUser ret = null;

            try
            {
                ret = passThruApiRepo.GetCurrentUser(currentUserId);
                // The key carries currentUserId, so a not-found fallback only returns the user
                // fetched for that same id.
                cache.CreateCacheEntry(nameof(GetCurrentUser) + "_" + currentUserId, ret);
            }
            catch (Exception ex)
            {
                // A NotFoundException from the remote returns the cached value under the same key,
                // and any other failure becomes an OperationException.
                ret = HandleError<AuthUser>(nameof(GetCurrentUser) + "_" + currentUserId, ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the group asynchronous.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        public override async Task<Group> GetGroupAsync(string groupId)
        {
            Group ret = null;

            try
            {
                ret =   await passThruApiRepo.GetGroupAsync(groupId).ConfigureAwait(false);
				// The key carries the group id, so each group gets its own fallback entry; a null
				// result is still cached under that key.
				cache.CreateCacheEntry("GetGroupAsync_" + groupId, ret);
            }
            catch (Exception ex)
            {
                ret = HandleError<Group>("GetGroupAsync_" + groupId, ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the group resources async.
        /// </summary>
        /// <param name="groupid">The groupid.</param>
        public override async Task<IEnumerable<GroupResource>> GetGroupResourcesAsync(string groupid)
        {
            IEnumerable<GroupResource> ret = null;

            try
            {
                ret = await passThruApiRepo.GetGroupResourcesAsync(groupid).ConfigureAwait(false);
				cache.CreateCacheEntry("GetGroupResourcesAsync_" + groupid, ret);
            }
            catch (Exception ex)
            {
                ret = HandleError<IEnumerable<GroupResource>>("GetGroupResourcesAsync_" + groupid, ex);
            }

            return ret;
        }


        /// <summary>
        /// Gets a value indicating whether this instance can be modified (from calling userservice).
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can be modified; otherwise, <c>false</c>.
        /// </value>
        public override bool CanBeModified
        {
            get
            {
                bool ret = false;

                try
                {
                    ret = passThruApiRepo.CanBeModified;
                    cache.CreateCacheEntry(nameof(CanBeModified), ret);
                }
				catch(Exception ex)
				{
					// HandleError only takes reference types, so the bool is boxed through
					// RefConverter and unwrapped with Value.
					ret = HandleError<RefConverter<bool>>(nameof(CanBeModified), ex).Value;
				}

                return ret;
            }
        }

        /// <summary>
        /// The backing store (if any).
        /// </summary>
        /// <value>
        /// The repository datasource.
        /// </value>
        public override RepositoryDatasourceEnum RepositoryDatasource
        {
            get
            {
                return RepositoryDatasourceEnum.Rest;
            }
        }

        /// <summary>
        /// Tests for an existing user.
        /// </summary>
        /// <param name="userid">The user identifier.</param>
        /// <returns>
        /// True or false.
        /// </returns>
        /// <exception cref="NotFoundException">User </exception>
        /// <exception cref="OperationException">Error calling backing store</exception>
        public override async Task<bool> HasUserAsync(string userid)
        {
            bool ret = false;

            try
            {
                ret = await passThruApiRepo.HasUserAsync(userid).ConfigureAwait(false);
				cache.CreateCacheEntry("HasUserAsync_" + userid, ret);
            }
			catch(Exception ex)
			{
				// The fallback reads RefConverter<bool> under this key, while the success path
				// stores a plain bool; the fallback only works if the cache converts between the
				// two.
				ret = HandleError<RefConverter<bool>>("HasUserAsync_" + userid, ex).Value;
			}
            
            return ret;
        }

        /// <summary>
        /// Gets the user asynchronous.
        /// </summary>
        /// <param name="userid">The userid.</param>
        public override async Task<AuthUser> GetCurrentUserAsync(string userid)
        {
            AuthUser ret = null;

            try
            {   
                ret = await passThruApiRepo.GetCurrentUserAsync(userid).ConfigureAwait(false);
				// The key prefix is "GetUserAsync_", not the method name; the success path and the
				// fallback must keep using the same string.
				cache.CreateCacheEntry("GetUserAsync_" + userid, ret);
            }
            catch (Exception ex)
            {
                ret = HandleError<AuthUser>("GetUserAsync_" + userid, ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the user by user name and password.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        public override async Task<AuthUser> GetUserByUserNameAndPasswordAsync(string userName, string password)
        {
            AuthUser ret = null;
            // The key includes a hash of the credentials, so the plain password never becomes part
            // of it.
            string cacheKey = "GetUserByUserNameAndPasswordAsync_" + userName + "_" + HashCredentials(userName, password);

            try
            {
                ret = await passThruApiRepo.GetUserByUserNameAndPasswordAsync(userName, password).ConfigureAwait(false);
                cache.CreateCacheEntry(cacheKey, ret);
            }
            catch (Exception ex)
            {
                // No fallback to the cache: a not-found from the remote means these credentials no
                // longer sign in (e.g. the password was changed), so it gives null, never the user
                // cached for them.
                ret = HandleError<AuthUser>(null, ex);
            }

            return ret;
        }

        /// <summary>
        /// Finds the users asynchronous.
        /// </summary>
        /// <param name="toFind">To find.</param>
        /// <param name="searchType">Type of the search.</param>
        /// <param name="pagingContext">The paging context.</param>
        /// <exception cref="Common.Error.Exceptions.OperationException">Error retrieving from WebAPI.</exception>
        public override async Task<IEnumerable<AuthUser>> FindUsersAsync(AuthUser toFind, FindTypeEnum searchType = FindTypeEnum.Or, PagingContext pagingContext = null)
        {
            IEnumerable<AuthUser> ret = null;

            try
            {
                // Search results are never cached.
                ret = await passThruApiRepo.FindUsersAsync(toFind, searchType, pagingContext).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A null key means a NotFoundException returns null instead of a cached value, and
                // any other error still throws.
                ret = HandleError<IEnumerable<AuthUser>>(null, ex);
            }

            return ret;
        }

        private ICollection<AuthClaim> CreateClaims()
        {
            List<AuthClaim> ret = new List<AuthClaim>()
            {
                new AuthClaim() { Name = CustomClaimTypeEnum.UserId.ToString(), Value = "1", Description = "System User ID as a claim.", Id = "1" },
                new AuthClaim() { Name = CustomClaimTypeEnum.BusinessMembershipApp.ToString(), Value = "1", Description = "Web Api as a claim.", Id = "1" },
            };

            return ret;
        }


        private void ValidateArgs()
        {
            Validation.Ck(v =>
            {
                v.Null("Web api repo must not be null.", passThruApiRepo);
                v.Null("The cache cannot be null.", cache);
            });
        }

        /// <summary>
        /// SHA-256 of "userName:password" in UTF-8, Base64 encoded; a null value counts as empty.
        /// The output is always 44 characters, since 32 bytes encode to 44 Base64 characters.
        /// </summary>
        private static string HashCredentials(string userName, string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes((userName ?? string.Empty) + ":" + (password ?? string.Empty)));
                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Only NotFoundException falls back to the cache. With a non-empty key, a cache miss
        /// throws a new NotFoundException that wraps the original. With an empty key the method
        /// returns default, which is null. Every other exception is wrapped in OperationException.
        /// </summary>
        private TRet HandleError<TRet>(string cacheKey, Exception exception)
            where TRet : class
        {
            TRet ret = default(TRet);

            if(exception is NotFoundException)
            {
                if(!string.IsNullOrEmpty(cacheKey))
                {
                    ret = cache.GetCacheEntry<TRet>(cacheKey);
                    if (ret == null)
                    {
                        throw new NotFoundException(cacheKey + " key was not in the cache.", exception);
                    }
                }                
            }
            else
            {
                throw new OperationException("Error retrieving from WebAPI.", exception);
            }
            
            return ret;
        }

        /// <summary>
        /// The account-recovery and change operations below pass straight through to the inner
        /// repository, with no caching or fallback.
        /// </summary>
        public override async Task RetrieveUsername(string email, NotificationClient notificationClient)
        {
            await this.passThruApiRepo.RetrieveUsername(email, notificationClient);
        }

        public override async Task<AuthUserRedactedIdentity> GetRedactedIdentityAsync(string searchInfo)
        {
            return await this.passThruApiRepo.GetRedactedIdentityAsync(searchInfo);
        }

        public override async Task GeneratePinAsync(
            string userId,
            NotificationMedium notificationMode,
            NotificationClient notificationClient)
        {
            await this.passThruApiRepo.GeneratePinAsync(userId, notificationMode, notificationClient);
        }

        public override async Task ChangePasswordAsync(ChangePasswordRequest request)
        {
            await this.passThruApiRepo.ChangePasswordAsync(request);
        }

        public override async Task ChangePasswordAsync(string userId, ChangePasswordRequest request)
        {
            await this.passThruApiRepo.ChangePasswordAsync(userId, request);
        }

        public override async Task ChangeUsernameAsync(string userId, string username)
        {
            await this.passThruApiRepo.ChangeUsernameAsync(userId, username);
        }
    }
}
