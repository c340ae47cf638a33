using Common.Configuration;
using Common.Error;
using Common.Error.Exceptions;
using Common.Notification;
using Common.Utility;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TrainingSystem.Domain.Client;
using TrainingSystem.Domain.Client.AccountRecovery;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using TrainingSystem.Domain.Client.User;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.User.Repository.Interfaces;
using static TrainingSystem.Domain.Services.User.UserServiceConstants;

namespace TrainingSystem.Domain.Services.User.Repository.Implementations
{
    /// <summary>
    /// Web api (server less) user repository.
    /// </summary>
    /// <seealso cref="BaseUserRepository" />
    public class WebAPIUserRepository : BaseUserRepository
    {
        IUserServerClient _client;
        IAccountRecoveryServerClient _accountRecoveryClient;

        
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
        /// Initializes a new instance of the <see cref="TrainingSystem.Domain.Services.User.Repository.Implementations.WebAPIUserRepository"/> class,
        /// resolving the user server and account recovery clients from DI.
        /// </summary>
        public WebAPIUserRepository()
        {
            // Both clients come from the global DI container at construction time, not from
            // constructor parameters.
            _client = ConfigurationConstants.DI.GetService<IUserServerClient>();
            _accountRecoveryClient = ConfigurationConstants.DI.GetService<IAccountRecoveryServerClient>();
           
            ValidateArgs();
        }

        private void ValidateArgs()
        {
            Validation.Ck(v =>
            {
                // Only the user client is checked, so a missing account-recovery client shows up
                // only when a recovery method is first used.
                v.NullFatal("The user server client cannot be null. Did you set it up in DI?", _client);
            });
        }

        /// <summary>
        /// Check the health of the hosted web api by its version status.
        /// </summary>
        /// <returns>
        /// Success if no status entry reports a failure, otherwise Failure.
        /// </returns>
        public async override Task<ConfigurationConstants.HealthCheckEnum> HealthCheckAsync()
        {
            ConfigurationConstants.HealthCheckEnum ret = ConfigurationConstants.HealthCheckEnum.Failure;

            try
            {
                Models.Version version = await _client.VersionAsync().ConfigureAwait(false);

                if (version != null)
                {
                    // Every status entry containing "Fail" counts as a failure. A null version
                    // leaves the result at Failure, and errors from the call are wrapped in
                    // OperationException.
                    var fails = version.Status.Where(x => x.Contains("Fail"));

                    if (!fails.Any())
                    {
                        ret = ConfigurationConstants.HealthCheckEnum.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new OperationException("Error getting version.", ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the current user from the user server.
        /// </summary>
        /// <param name="currentUserId">Current user identifier.</param>
        public override AuthUser GetCurrentUser(string currentUserId)
        {
            Task<AuthUser> t = GetCurrentUserAsync(currentUserId);
			// Waits at most 10 ms, but Result then blocks until the task finishes whatever the
			// wait returned. A failed call therefore surfaces as an AggregateException.
			t.Wait(10);
            return t.Result;
        }

        /// <summary>
        /// Gets the group asynchronously.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        public override Task<Group> GetGroupAsync(string groupId)
        {
            return _client.Group2Async(groupId);
        }

        /// <summary>
        /// Gets the group resources async.
        /// </summary>
        /// <param name="groupid">The groupid.</param>
        public override async Task<IEnumerable<GroupResource>> GetGroupResourcesAsync(string groupid)
        {
            return await _client.GroupResourcesAsync(groupid);
        }



        /// <summary>
        /// Gets the current user from the user server asynchronously.
        /// </summary>
        /// <param name="userid">Current user identifier.</param>
        public override Task<AuthUser> GetCurrentUserAsync(string userid)
        {
            // The userid parameter is not used; the server returns the user that belongs to the
            // current token.
            return _client.CurrentuserAsync();
        }

        /// <summary>
        /// Gets the user by the user name and password asynchronous.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        public override async Task<AuthUser> GetUserByUserNameAndPasswordAsync(string userName, string password)
        {
            ITokenBuilder tokenBuilder = _client.TokenBuilder;
            tokenBuilder.CurrentPassword = password;
            tokenBuilder.CurrentUsername = userName;
            // The token has to be obtained with these credentials before the lookup, because the
            // current-user call authenticates with it. Its CurrentUserId is then handed to
            // GetCurrentUser.
            await tokenBuilder.SetOrGetTokenAsync();

            return GetCurrentUser(tokenBuilder.CurrentUserId);
        }

        /// <summary>
        /// Tests for an existing user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>
        /// True or false.
        /// </returns>
        public override async Task<bool> HasUserAsync(string userId)
        {
            Task t = _client.HasUserAsync(userId);
            // WhenAny completes with the call without rethrowing its failure, so a call the server
            // refuses (an unknown id) gives false, and no thread is blocked while it runs.
            await Task.WhenAny(t).ConfigureAwait(false);
            return (t.IsCompleted && !t.IsFaulted && !t.IsCanceled);
        }


        /// <summary>
        /// Updates the user asynchronously.
        /// </summary>
        /// <param name="userToUpdate">The user to update.</param>
        public override Task UpdateUserAsync(AuthUser userToUpdate)
        {
            return _client.UpdateAsync(userToUpdate);
        }
        
              

        /// <summary>
        /// Finds the users asynchronous.
        /// </summary>
        /// <param name="toFind">To find.</param>
        /// <param name="searchType">Type of the search.</param>
        /// <param name="pagingContext">The paging context.</param>
        /// <exception cref="Common.Error.Exceptions.NotFoundException">Could not find using the search criteria.</exception>
        /// <exception cref="Common.Error.Exceptions.OperationException">The search type was not known " + searchType.ToString() + "."</exception>
        public override async Task<IEnumerable<AuthUser>> FindUsersAsync(AuthUser toFind, FindTypeEnum searchType = FindTypeEnum.Or, PagingContext pagingContext = null)
        {
            IEnumerable<AuthUser> ret = null;
            FindTypeEnum st;

            // Parsing the enum's own name always succeeds for named values. Only a numeric value
            // outside the enum fails and reaches the OperationException branch.
            if (Enum.TryParse(searchType.ToString(), out st))
            {
                ret = await _client.FindAsync(new FindUserRequest { AuthUser = toFind, SearchType = st, Paging = pagingContext });

                // An empty result throws NotFoundException, which is what lets the caching
                // repository's fallback run.
                if(ret.Count() == 0)
                {
                    throw new NotFoundException("Could not find using the search criteria.");
                }
            }
            else
            {
                throw new OperationException("The search type was not known " + searchType.ToString() + ".");
            }

            return ret;
        }

        public override async Task RetrieveUsername(string email, NotificationClient notificationClient)
        {
            await this._accountRecoveryClient.ForgotUsernameAsync(email);
        }

        public override async Task<AuthUserRedactedIdentity> GetRedactedIdentityAsync(string searchInfo)
        {
            return await _accountRecoveryClient.FindRedactedUserAsync(searchInfo);
        }

        public override async Task GeneratePinAsync(
            string userId,
            NotificationMedium notificationMode,
            NotificationClient notificationClient)
        {

            await _accountRecoveryClient.GeneratePinAsync(userId, notificationMode);
        }

        public override async Task ChangePasswordAsync(ChangePasswordRequest request)
        {
            await _accountRecoveryClient.SetPasswordAsync(request);
        }

        public override async Task ChangePasswordAsync(string userId, ChangePasswordRequest request)
        {
            // userId is not sent; the user client changes the password of the authenticated user.
            // The overload without an id goes through account recovery instead.
            await _client.SetPasswordAsync(request);
        }

        public override async Task ChangeUsernameAsync(string userId, string username)
        {
            // userId is not sent here either; the change applies to the authenticated user.
            await _client.SetUsernameAsync(username);
        }
    }
}
