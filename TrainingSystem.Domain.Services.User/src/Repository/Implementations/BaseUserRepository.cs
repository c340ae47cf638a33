using Common.Configuration;
using Common.Error;
using Common.Error.Exceptions;
using Common.MaskingValidation;
using Common.Notification;
using Common.Utility;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.User.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static TrainingSystem.Domain.Services.User.UserServiceConstants;

namespace TrainingSystem.Domain.Services.User.Repository.Implementations
{
    /// <summary>
    /// Base user repository.
    /// </summary>
    public abstract class BaseUserRepository : IUserRepository
    {
        #region Private fields
        /// <summary>
        /// This caches the first non-null user loaded by GetCurrentUser for the lifetime of this
        /// repository instance. It is never reset here, so later calls with a different ID still
        /// return this user.
        /// </summary>
        private AuthUser _currentUser;
        #endregion

        #region IUserRepository implementation
        /// <summary>
        /// Gets the datasource of the repository.
        /// </summary>
        public abstract RepositoryDatasourceEnum RepositoryDatasource { get; }

        /// <summary>
        /// Checks whether a user exists.
        /// </summary>
        /// <returns>The task result is true if the user exists.</returns>
        public abstract Task<bool> HasUserAsync(string userId);

        /// <summary>
        /// Gets a group if it exists.
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns>The group, null if none exists.</returns>
        public abstract Task<Models.Group> GetGroupAsync(string groupId);

        /// <summary>
        /// Get the resources in a group.
        /// </summary>
        /// <param name="groupid"></param>
        /// <returns>The resources, null if the group doesn't exist, an empty collection if it does exist but has no resources.</returns>
        public abstract Task<IEnumerable<GroupResource>> GetGroupResourcesAsync(string groupid);

        /// <summary>
        /// Gets the current user.
        /// </summary>
        /// <param name="userid"></param>
        /// <returns>The current user is user ID setter was called, the user with that ID.  If user ID setter has not
        /// been called, or if no such user exists, then the task result is null.</returns>
        public abstract Task<AuthUser> GetCurrentUserAsync(string userid);

        /// <summary>
        /// Gets a user by the username and password.
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        /// <param name="password">The users password.</param>
        /// <returns>The found user or null.</returns>
        public abstract Task<AuthUser> GetUserByUserNameAndPasswordAsync(string userName, string password);

        /// <summary>
        /// Performs a health check on the repository.  Function should throw an exception if a connection cannot be made.
        /// </summary>
        /// <returns>The task result contains the results of the health check.</returns>
        public abstract Task<ConfigurationConstants.HealthCheckEnum> HealthCheckAsync();

        /// <summary>
        /// Finds users matching some conditions in their model.
        /// </summary>
        /// <param name="toFind">The user to perform a search on.</param>
        /// <param name="searchType">The type of search to perform, exact match or starts with.</param>
        /// <param name="pagingContext">The paging context for the search.  If null, then all records will be returned
        /// in one page.  The total pages element will not be accurate in that case, but it will contain the total
        /// number of records.</param>
        /// <returns>The list of users found and paging context, if any.</returns>
        public abstract Task<IEnumerable<AuthUser>> FindUsersAsync(AuthUser toFind, Models.FindTypeEnum searchType = FindTypeEnum.Exact, PagingContext pagingContext = null);

        /// <summary>
        /// Finds user by Email Address and returns AuthUser object with 'UserName'.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="notificationClient"></param>
        public abstract Task RetrieveUsername(string email, NotificationClient notificationClient);

        /// <summary>
        /// Gets a redacted identity to distinguish a user from for instance during account recovery.
        /// </summary>
        /// <param name="searchInfo">The info to search with.</param>
        /// <returns>The user info, or null if nothing matched.</returns>
        public abstract Task<AuthUserRedactedIdentity> GetRedactedIdentityAsync(string searchInfo);

        /// <summary>
        /// Generate a 'PIN' to Reset the password and update the User record with the PIN.
        /// </summary>
        /// <param name="userId">User Id to generate PIN for.</param>
        /// <param name="notificationMode">Mode to deliver notification - Email - SMS - (both).</param>
        /// <param name="notificationClient">Notification Client supplied to send notification. </param>
        /// <returns></returns>
        public abstract Task GeneratePinAsync(string userId, Models.NotificationMedium notificationMode, NotificationClient notificationClient);

        /// <summary>
        /// Changes a users password.
        /// </summary>
        /// <param name="request">The password change information.</param>
        /// <returns>The task.</returns>
        public abstract Task ChangePasswordAsync(ChangePasswordRequest request);

        /// <summary>
        /// Changes a users password.
        /// </summary>
        /// <param name="userId">The user ID.</param>
        /// <param name="request">The password change information.</param>
        /// <returns>The task.</returns>
        public abstract Task ChangePasswordAsync(string userId, ChangePasswordRequest request);

        /// <summary>
        /// Changes a users username.
        /// </summary>
        /// <param name="userId">The user ID.</param>
        /// <param name="username">The new username.</param>
        /// <returns>The task.</returns>
        public abstract Task ChangeUsernameAsync(string userId, string username);
        #endregion


        #region Protected methods
        /// <summary>
        /// Performs a health check on the repository.
        /// </summary>
        /// <param name="userRepoName">The name of the user repository, for the synchronous method name.</param>
        protected internal void DoHealthCheck(string userRepoName)
        {
            // The async lambda returns the health-check task as its value, so Task.Run yields a
            // task of a task. Blocking on the outer Result hands back the inner health-check task,
            // not its enum value, so that task is waited for too.
            var task = Task.Run(async () => HealthCheckAsync()).Result;
            task.Wait();
            // The inner task is treated as failed when it reports Bad. Its Exception, which may be
            // null, is attached to the fatal error.
            if (!task.IsCompleted || task.Result == ConfigurationConstants.HealthCheckEnum.Bad)
                throw new FatalValidationException($"User repository {userRepoName} health check failed, fatal error.", task.Exception);
        }
        #endregion

        #region Virtual methods that may be overridden, but typically do not need to be
        /// <summary>
        /// Gets the current user once the user ID has been set.  Calls <see cref="GetCurrentUserAsync"/>.
        /// </summary>
        /// <param name="currentUserId">The ID of the current user.</param>
        /// <returns>The current user, or null if the user ID has not been set or if no such user exists.</returns>
        public virtual AuthUser GetCurrentUser(string currentUserId)
        {
            // The null check runs before any cache lookup, so a null ID fails even when a user is
            // already cached.
            Validation.Ck(v => v.NullFatal("The current user ID must be set in initialization. This is typically done as part of authentication.", currentUserId));
            // Only a null cache triggers a lookup. If the store finds no user, the null result is
            // not cached, and every later call queries the store again.
            if (_currentUser == null)
            {
                // The async lookup is supplied by the concrete repository; this wrapper only adds
                // synchronous access and caching.
                Task<AuthUser> t = GetCurrentUserAsync(currentUserId);
                // This blocks the calling thread until the lookup finishes, so callers get a
                // synchronous result from an async store.
                t.Wait();
                // A faulted lookup is rethrown as an OperationException carrying the task's
                // exception, rather than returning a partial user.
                if (t.IsFaulted) throw new OperationException("Error setting current user.", t.Exception);
                // This stores the lookup result, which may be null when no such user exists.
                _currentUser = t.Result;
            }
            // The same instance is returned on each call, so changes made to it are seen by later
            // callers of this repository.
            return _currentUser;
        }

        /// <summary>
        /// Gets whether the repository allows modification of the current user.  Default = false.
        /// </summary>
        public virtual bool CanBeModified { get => false; }

        /// <summary>
        /// Updates a user.
        /// </summary>
        /// <param name="userToUpdate">The user to update.</param>
        /// <returns>The task.</returns>
        /// <exception cref="OperationException">if calls to modify users are not allowed.</exception>
        public virtual Task UpdateUserAsync(AuthUser userToUpdate)
        {
            // By default the store is read-only, in line with CanBeModified returning false.
            // Repositories that allow updates are expected to override both members together.
            throw new OperationException("This repository is not designed to allow modification of users.");
        }

        /// <summary>
        /// Hydrates a user attributes.
        /// </summary>
        /// <param name="toHydrate">The user to read in attributes for.</param>
        /// <returns>The task.</returns>
        public virtual Task HydrateUserAttributesAsync(AuthUser toHydrate)
        {
            // By default there is nothing extra to load, so this returns an already-completed
            // task. Callers can always await it, and the user is left unchanged.
            return Task.CompletedTask;
        }
        #endregion
    }
}
