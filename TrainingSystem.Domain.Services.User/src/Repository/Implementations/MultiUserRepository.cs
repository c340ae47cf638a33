/*
 * Presents several user repositories as one, in the order they were passed in. Read methods try
 * each repository in turn and stop at the first usable answer. Updates go to every modifiable
 * repository, unless one that holds the user forbids changes. The notification, pin, password and
 * username methods run only on repositories the selector approves, so SetRepositorySelector must
 * be called before them. Failures from single repositories are collected, then either logged at
 * debug level or wrapped in the exception that is thrown.
 */
using Common.Configuration;
using Common.Error;
using Common.Error.Exceptions;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.User.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Common.Notification;

namespace TrainingSystem.Domain.Services.User.Repository.Implementations
{
    /// <summary>
    /// Serves as both an IUserRepository and a selector-aware composite. Callers that know only the
    /// interface can hand it to code that expects one repository.
    /// </summary>
    public class MultiUserRepository : BaseUserRepository, IMultiUserRepositoryWithSelector
    {
        /// <summary>
        /// Stored as passed in, without a copy. It is enumerated again on every call, and its order
        /// sets which repository is asked first.
        /// </summary>
        private IEnumerable<IUserRepository> _repositories = null;
        /// <summary>
        /// Stays null until SetRepositorySelector runs. It is read only through RepoSelector, which
        /// checks that it has been set.
        /// </summary>
        private IUserRepositorySelector _repositorySelector = null;

        /// <summary>
        /// Lets repositories be listed inline; the array order becomes the lookup priority.
        /// </summary>
        public MultiUserRepository(params IUserRepository[] userRepositories)
        {
            // The field is assigned before ValidateArgs runs, because ValidateArgs checks the
            // field rather than the argument.
            this._repositories = userRepositories;
            this.ValidateArgs();
        }
        /// <summary>
        /// Accepts any sequence, such as one built by a container; ValidateArgs enumerates it once
        /// with Count().
        /// </summary>
        public MultiUserRepository(IEnumerable<IUserRepository> userRepositories)
        {
            this._repositories = userRepositories;
            this.ValidateArgs();
        }

        /// <summary>
        /// Passes Validation.Ck a null check and a "more than zero repositories" check. Every later
        /// loop therefore has at least one repository to visit.
        /// </summary>
        private void ValidateArgs()
        {
            Validation.Ck((v) =>
            {
                v.NullThrow("The user repositories cannot be null.", this._repositories);
                v.True("There must be at least one user repository in the passed in repositories.", this._repositories.Count() > 0);
            }
            );
        }

        /// <summary>
        /// Reports UNHEALTHY as soon as any repository does; any other result from a repository
        /// leaves the combined state HEALTHY.
        /// </summary>
        public override async Task<ConfigurationConstants.HealthCheckEnum> HealthCheckAsync()
        {
            ConfigurationConstants.HealthCheckEnum ret = ConfigurationConstants.HealthCheckEnum.HEALTHY;

            foreach (IUserRepository userRepository in _repositories)
            {
                Task<ConfigurationConstants.HealthCheckEnum> op = userRepository.HealthCheckAsync();
                // Each check is awaited synchronously and in order, so the next repository is
                // checked only after the previous one finishes. A check that throws ends this
                // method with that exception.
                op.Wait();
                if (op.Result == ConfigurationConstants.HealthCheckEnum.UNHEALTHY)
                {
                    ret = ConfigurationConstants.HealthCheckEnum.UNHEALTHY;
                    // Stops at the first unhealthy repository; repositories after it are not
                    // checked.
                    break;
                }
            }

            // The result is already known here, so it is wrapped in a completed task to fit the
            // async signature.
            return await Task.FromResult(ret);
        }

        /// <summary>
        /// Gets the group information for the group requested.
        /// </summary>
        public override async Task<Group> GetGroupAsync(string groupid)
        {
            // Collects failures from repositories tried before the one that answered. They end up
            // in the NotFoundException or in the debug log.
            List<Exception> exceptions = new List<Exception>();
            Group ret = null;

            Validation.Ck((v) => v.NullOrEmpty("The group id cannot be null.", groupid));

            foreach (IUserRepository userRepository in _repositories)
            {
                try
                {
                    ret = await userRepository.GetGroupAsync(groupid);
                    // The loop stops at the first repository that does not throw, even if it
                    // returned null. Later repositories are then not asked, and the null leads to
                    // the NotFoundException below.
                    break;
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (ret == null)
            {
                // Thrown when every repository failed, or when the first one that did not fail
                // returned null. Earlier failures travel along as inner exceptions.
                throw new NotFoundException("Could not find group: " + groupid + ".", exceptions);
            }
            else if (exceptions.Count() > 0)
            {
                // A group was found, so earlier repository failures are only logged at debug level
                // and not rethrown.
                UserServiceConstants.LOG.LogDebug(new OperationException("Exceptions collected during operation.", exceptions), "Warning: Errors generated during operation.");
            }

            return ret;
        }

        /// <summary>
        /// Gets the group resources for the caller based on their group id.
        /// </summary>
        public override async Task<IEnumerable<GroupResource>> GetGroupResourcesAsync(string groupid)
        {
            List<Exception> exceptions = new List<Exception>();
            IEnumerable<GroupResource> ret = null;

            Validation.Ck((v) => v.NullOrEmpty("The group id cannot be null.", groupid));

            foreach (IUserRepository userRepository in _repositories)
            {
                try
                {
                    ret = await userRepository.GetGroupResourcesAsync(groupid);
                    // As in GetGroupAsync, the first call that does not throw ends the search,
                    // whether or not it returned resources.
                    break;
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (ret == null)
            {
                throw new NotFoundException("Could not get group resource for: " + groupid + ".", exceptions);
            }
            else if (exceptions.Count() > 0)
            {
                UserServiceConstants.LOG.LogDebug(new OperationException("Exceptions collected during operation.", exceptions), "Warning: Errors generated during operation.");
            }

            return ret;
        }

        /// <summary>
        /// Gets the current user that matches the user id passed in.
        /// </summary>
        public async override Task<AuthUser> GetCurrentUserAsync(string userid)
        {
            // Checks the id before the exception list is built; an empty or null id fails without
            // touching any repository.
            Validation.Ck((v) => v.NullOrEmpty("The user id cannot be null.", userid));

            List<Exception> exceptions = new List<Exception>();

            foreach (IUserRepository userRepository in _repositories)
            {
                try
                {
                    var user = await userRepository.GetCurrentUserAsync(userid);
                    // Unlike the other lookups, a null result moves on to the next repository. For
                    // example, if A returns null, B throws and C returns a user, C's user is
                    // returned and B's exception is discarded.
                    if (user != null)
                    {
                        // Returns straight from the loop, so exceptions from earlier repositories
                        // are neither logged nor thrown.
                        return user;
                    }
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (exceptions.Count() > 0)
            {
                UserServiceConstants.LOG.LogDebug(new OperationException("Exceptions collected during operation.", exceptions), "Warning: Errors generated during operation.");
            }

            // Not finding the user is not an error here; the caller gets null even if every
            // repository threw.
            return null;
        }

        /// <summary>
        /// Gets the user for the user name passed.
        /// </summary>
        public override async Task<AuthUser> GetUserByUserNameAndPasswordAsync(string userName, string password)
        {
            List<Exception> exceptions = new List<Exception>();
            AuthUser user = null;

            Validation.Ck((v) =>
            {
                v.NullOrEmpty("The user name cannot be null.", userName);
                v.NullOrEmpty("The password cannot be null.", password);
            });

            foreach (IUserRepository userRepository in _repositories)
            {
                try
                {
                    user = await userRepository.GetUserByUserNameAndPasswordAsync(userName, password);
                    // The first repository that answers without throwing decides; a null result
                    // there ends in the NotFoundException, not in a try of the next repository.
                    break;
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (user == null)
            {
                // Only the user name goes into the message; the password is not included.
                throw new NotFoundException("Could not get user for username: " + userName + ".", exceptions);
            }
            else if (exceptions.Count() > 0)
            {
                UserServiceConstants.LOG.LogDebug(new OperationException("Exceptions collected during operation.", exceptions), "Warning: Errors generated during operation.");
            }

            return user;
        }


        /// <summary>
        /// Updates the passed in user.
        /// If the user is in a user repository that can be modified and a modifiable group (does not apply to
        /// things like SSO), then it will be modified. Otherwise, the update will be skipped.
        /// </summary>
        public override async Task UpdateUserAsync(AuthUser userToUpdate)
        {
            List<Exception> exceptions = new List<Exception>();
            bool updateDone = false;

            // Rejects a null user before the permission check reads userToUpdate.Id.
            Validation.Ck((v) => v.Null("The user to update cannot be null.", userToUpdate));

            // First we need to check for repositories that we don't allow updates to.
            if (!await this.InReposThatDontAllowUpdateAsync(userToUpdate))
            {
                // Every repository with CanBeModified true gets the update, not just the first.
                // One success is enough to set updateDone, even if others throw.
                foreach (IUserRepository userRepository in this._repositories)
                {
                    try
                    {
                        if (userRepository.CanBeModified == true)
                        {
                            await userRepository.UpdateUserAsync(userToUpdate);
                            updateDone = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(ex);
                    }
                }
            }

            // Also reached when InReposThatDontAllowUpdateAsync returns true: the loop is skipped
            // and this exception is thrown with an empty exception list.
            if (updateDone == false)
            {
                throw new OperationException("Failed to update user with id: " + userToUpdate.Id + ".", exceptions);
            }

            if (exceptions.Count() > 0)
            {
                UserServiceConstants.LOG.LogDebug(new OperationException("Exceptions collected during operation.", exceptions), "Warning: Errors generated during operation.");
            }
        }

        /// <summary>
        /// Returns true if any repository that reports holding the user is read-only, or returns a
        /// user whose own CanBeModified is false.
        /// </summary>
        private async Task<bool> InReposThatDontAllowUpdateAsync(AuthUser userToUpdate)
        {
            bool ret = false;
            List<Exception> exceptions = new List<Exception>();

            foreach (IUserRepository userRepository in this._repositories)
            {
                try
                {
                    // Only repositories that report holding this id are considered; the others
                    // cannot block the update.
                    if (await userRepository.HasUserAsync(userToUpdate.Id))
                    {
                        if (userRepository.CanBeModified == false)
                        {
                            ret = true;
                            break;
                        }
                        else
                        {
                            // The repository allows changes, so the user record itself is loaded
                            // to check its own flag. A null record throws on the next line and is
                            // handled by the catch below.
                            AuthUser user = await userRepository.GetCurrentUserAsync(userToUpdate.Id);
                            if (user.CanBeModified == false)
                            {
                                ret = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A repository that fails during this check is logged as a warning and treated
                    // as not blocking. The search continues with the next repository.
                    UserServiceConstants.LOG.LogWarning(ex, "Checking user for update.");
                }
            }


            return ret;
        }

        /// <summary>
        /// Returns true if the user id is found in the system.
        /// </summary>
        public override async Task<bool> HasUserAsync(string userId)
        {
            List<Exception> exceptions = new List<Exception>();
            bool ret = false;
            bool operationSucceeded = false;

            Validation.Ck((v) => v.NullOrEmpty("The user id cannot be null or empty.", userId));

            foreach (IUserRepository userRepository in this._repositories)
            {
                try
                {
                    // The first repository that answers without throwing decides, even with false.
                    // For example, if A throws and B returns false, the result is false, A's error
                    // is logged and C is never asked.
                    ret = await userRepository.HasUserAsync(userId);
                    operationSucceeded = true;
                    break;
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            // Only when every repository threw is the lookup treated as failed, not as "user
            // absent".
            if (operationSucceeded == false)
            {
                throw new OperationException("Has user failed for user id: " + userId + ".", exceptions);
            }

            if (exceptions.Count() > 0)
            {
                UserServiceConstants.LOG.LogDebug(new OperationException("Exceptions collected during operation.", exceptions), "Warning: Errors generated during operation.");
            }

            return ret;
        }

        /// <summary>
        /// Returns users that match the criteria from the user to find.
        /// 
        /// If the find type is set to 'BeginsWith', then first names, last names, and email addresses will be
        /// searched. The match criteria is as follows:
        /// 
        ///     First Name: [UserToFind first name passed]%
        ///     Last Name: [UserToFind last name passed]%
        ///     Email Address: [UserToFind email address passed]%
        ///     
        /// If the find type is set to 'Exact', then user names, first names, and last names exact matches.
        /// The match criteria is as follows:
        /// 
        ///     User Name: [UserToFind user name passed]
        ///     First Name: [UserToFind first name passed]
        ///     Last Name: [UserToFind last name passed]
        ///     
        /// If the find type is set to 'FullName', then the concatenation of 'firstName' lastName' will be
        /// used with the string passed to the firstname fields. If it is a single word then it is parsed as
        /// the first name only.
        /// </summary>
        public override async Task<IEnumerable<AuthUser>> FindUsersAsync(AuthUser toFind, FindTypeEnum searchType = FindTypeEnum.BeginsWith, PagingContext pagingContext = null)
        {
            List<Exception> exceptions = new List<Exception>();
            bool operationSucceeded = false;
            List<AuthUser> ret = new List<AuthUser>();

            Validation.Ck((v) => v.Null("The user used to do the find cannot be null.", toFind));

            foreach (IUserRepository userRepository in this._repositories)
            {
                try
                {
                    // Only the first repository that answers without throwing contributes; results
                    // are not merged across repositories.
                    ret.AddRange(await userRepository.FindUsersAsync(toFind, searchType, pagingContext));
                    operationSucceeded = true;
                    break;
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (operationSucceeded == false)
            {
                // If every failure was a NotFoundException, the result is reported as not found
                // rather than as an operation failure.
                if (exceptions.All(x => x is NotFoundException))
                {
                    throw new NotFoundException("User could not be found.", exceptions);
                }
                else
                {
                    throw new OperationException("Find users failed.", exceptions);
                }
            }


            if (exceptions.Count() > 0)
            {
                UserServiceConstants.LOG.LogDebug(new OperationException("Exceptions collected during operation.", exceptions), "Warning: Errors generated during operation.");
            }

            // An empty result from the answering repository is turned into a NotFoundException, so
            // callers never receive an empty list.
            if (ret.Count() == 0)
            {
                throw new NotFoundException("No users found.", exceptions);
            }

            return ret;
        }

        /// <summary>
        /// Gets the parts of the user that will not normally make up the user object.
        /// This will include the following attributes: roles.
        /// </summary>
        public override async Task HydrateUserAttributesAsync(AuthUser toHydrate)
        {
            List<Exception> exceptions = new List<Exception>();
            bool operationSucceeded = false;

            Validation.Ck((v) => v.Null("The user used to hydrate attributes cannot be null.", toHydrate));

            foreach (IUserRepository userRepository in this._repositories)
            {
                try
                {
                    // The selector is consulted inside the try. An exception from it, including
                    // the one RepoSelector raises when no selector was set, is collected like a
                    // repository failure.
                    if (this.RepoSelector.UseRepository(userRepository, toHydrate.Id) == true)
                    {
                        await userRepository.HydrateUserAttributesAsync(toHydrate);
                        operationSucceeded = true;
                        // Only the first repository the selector approves is hydrated; the loop
                        // stops after it succeeds.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (operationSucceeded == false)
            {
                // If the selector approved no repository, the list is empty. All then returns true
                // and a NotFoundException is thrown.
                if (exceptions.All(x => x is NotFoundException))
                {
                    throw new NotFoundException("User could not be found.", exceptions);
                }
                else
                {
                    throw new OperationException("Hydrate attributes failed.", exceptions);
                }
            }


            if (exceptions.Count() > 0)
            {
                UserServiceConstants.LOG.LogDebug(new OperationException("Exceptions collected during operation.", exceptions), "Warning: Errors generated during operation.");
            }
        }

        /// <summary>
        /// Must be called before any method that reads RepoSelector; a later call replaces the
        /// selector for every following operation.
        /// </summary>
        public void SetRepositorySelector(IUserRepositorySelector repoSelector)
        {
            this._repositorySelector = repoSelector;
        }

        /// <summary>
        /// Sends out an email with the username associated to the provided email address.
        /// </summary>
        public override async Task RetrieveUsername(string email, NotificationClient notificationClient)
        {
            List<Exception> exceptions = new List<Exception>();
            bool operationSucceeded = false;

            // The selector runs with a null user id, since only an email is known. It runs while
            // the loop enumerates, outside the try, so a selector exception escapes directly.
            foreach (IUserRepository userRepository in this._repositories.Where(x => this.RepoSelector.UseRepository(x, null) == true))
            {
                try
                {
                    // Every approved repository is called, not just the first. A user in more than
                    // one repository may therefore be notified more than once.
                    await userRepository.RetrieveUsername(email, notificationClient);
                    operationSucceeded = true;
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            // Throws only if no approved repository succeeded and at least one failed. If none was
            // approved, the method returns silently; if one succeeded, other failures are dropped
            // without logging.
            if (!operationSucceeded && exceptions.Count > 0)
            {
                throw new OperationException("Exceptions collected during operation.", exceptions);
            }
        }

        /// <summary>
        /// Gets the redacted identity information for the user.
        /// </summary>
        public override async Task<AuthUserRedactedIdentity> GetRedactedIdentityAsync(string searchInfo)
        {
            AuthUserRedactedIdentity result = null;
            List<Exception> exceptions = new List<Exception>();

            // The search text is not a user id, so the selector is asked with null as the id.
            foreach (IUserRepository userRepository in this._repositories.Where(x => this.RepoSelector.UseRepository(x, null) == true))
            {
                try
                {
                    AuthUserRedactedIdentity r = await userRepository.GetRedactedIdentityAsync(searchInfo);
                    // A null result moves on to the next approved repository; the first non-null
                    // identity wins.
                    if (r != null)
                    {
                        result = r;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (result == null)
            {
                // With any failures and no result, the failures are reported rather than a plain
                // not found. For example, if A throws and B returns null, the result is an
                // OperationException.
                if (exceptions.Count > 0)
                {
                    throw new OperationException("Exceptions collected during operation.", exceptions);
                }
                else
                {
                    throw new NotFoundException("User could not be found.");
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the pin through every repository the selector approves for this user id. It throws
        /// only when all approved attempts failed.
        /// </summary>
        public override async Task GeneratePinAsync(string userId, NotificationMedium notificationMode, NotificationClient notificationClient)
        {
            List<Exception> exceptions = new List<Exception>();
            bool operationSucceeded = false;

            // The selector runs during enumeration and outside the try, so an unset selector or a
            // selector exception ends the call without reaching any repository.
            foreach (IUserRepository userRepository in this._repositories.Where(x => this.RepoSelector.UseRepository(x, userId) == true))
            {
                try
                {
                    await userRepository.GeneratePinAsync(userId, notificationMode, notificationClient);
                    operationSucceeded = true;
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (!operationSucceeded && exceptions.Count > 0)
            {
                throw new OperationException("Exceptions collected during operation.", exceptions);
            }
        }

        /// <summary>
        /// Applies the change in every repository the selector approves for request.UserId.
        /// </summary>
        public override async Task ChangePasswordAsync(ChangePasswordRequest request)
        {
            List<Exception> exceptions = new List<Exception>();
            bool operationSucceeded = false;

            // request.UserId is read inside the selector lambda, so the request is read only when
            // the loop starts.
            foreach (IUserRepository userRepository in this._repositories.Where(x => this.RepoSelector.UseRepository(x, request.UserId) == true))
            {
                try
                {
                    await userRepository.ChangePasswordAsync(request);
                    operationSucceeded = true;
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            // Succeeds if any approved repository succeeded. For example, if A succeeds and B
            // throws, no error is raised and B's exception is dropped.
            if (!operationSucceeded && exceptions.Count > 0)
            {
                throw new OperationException("Exceptions collected during operation.", exceptions);
            }
        }

        /// <summary>
        /// Same fan-out as the single-argument overload, but the selector is asked with the
        /// explicit userId and not request.UserId.
        /// </summary>
        public override async Task ChangePasswordAsync(string userId, ChangePasswordRequest request)
        {
            List<Exception> exceptions = new List<Exception>();
            bool operationSucceeded = false;

            foreach (IUserRepository userRepository in this._repositories.Where(x => this.RepoSelector.UseRepository(x, userId) == true))
            {
                try
                {
                    await userRepository.ChangePasswordAsync(userId, request);
                    operationSucceeded = true;
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (!operationSucceeded && exceptions.Count > 0)
            {
                throw new OperationException("Exceptions collected during operation.", exceptions);
            }
        }

        /// <summary>
        /// Renames the user in every approved repository. A partial success counts as success, so
        /// the name can end up changed in some repositories and not in others.
        /// </summary>
        public override async Task ChangeUsernameAsync(string userId, string username)
        {
            List<Exception> exceptions = new List<Exception>();
            bool operationSucceeded = false;

            foreach (IUserRepository userRepository in this._repositories.Where(x => this.RepoSelector.UseRepository(x, userId) == true))
            {
                try
                {
                    await userRepository.ChangeUsernameAsync(userId, username);
                    operationSucceeded = true;
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (!operationSucceeded && exceptions.Count > 0)
            {
                throw new OperationException("Exceptions collected during operation.", exceptions);
            }
        }

        /// <summary>
        /// Every read re-checks the field with Validation.Ck, so methods that use the selector fail
        /// at first use when SetRepositorySelector has not run.
        /// </summary>
        private IUserRepositorySelector RepoSelector
        {
            get
            {
                Validation.Ck((v) => v.Null("The repository selector was not set. Need to use the SetRepositorySelector method to do this.", this._repositorySelector));

                return this._repositorySelector;
            }
        }

        /// <summary>
        /// The composite has no data source of its own, so it always reports NotApplicable.
        /// </summary>
        public override UserServiceConstants.RepositoryDatasourceEnum RepositoryDatasource
        {
            get
            {
                return UserServiceConstants.RepositoryDatasourceEnum.NotApplicable;
            }
        }
    }
}
