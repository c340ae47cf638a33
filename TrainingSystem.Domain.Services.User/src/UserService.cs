using Common.Configuration;
using Common.Error;
using Common.Error.Exceptions;
using Common.MaskingValidation;
using Common.Notification;
using Common.Notification.Interfaces;
using Common.Notification.Model;
using Common.Service;
using Common.Service.Interfaces;
using Common.Utility;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.User.Repository.Interfaces;

namespace TrainingSystem.Domain.Services.User
{
    /// <summary>
    /// A service API for handling users.
    /// </summary>
    public class UserService : BaseService, IUserRepositorySelector
    {



        #region Fields And Properties

        private IMultiUserRepositoryWithSelector _userPersistence = null;
        private NotificationClient _notification = null;
        private string _currentUserId;




        #endregion




        #region Startup
        /// <summary>
        /// Setup constructor.
        /// </summary>
        public UserService() : base(new BaseServiceErrorHandler(UserServiceConstants.LOG))
        {
            // Setup the external resources.
            _userPersistence = ConfigurationConstants.DI.GetService<IMultiUserRepositoryWithSelector>();
            // The same client is handed to the repository for PIN and username notifications, so
            // both paths send through one configured client.
            _notification = new NotificationClient(null);


            // Validate running start logic.
            Validation.Ck((v) =>
            {
                // A missing registration fails here at construction rather than on the first call.
                v.NullFatal("The user persistence has not been setup for dependency injection.", _userPersistence);
            });

            // Finish setting up user persistence.
            _userPersistence.SetRepositorySelector(this);
        }



        /// <summary>
        /// Setup constructor.
        /// </summary>
        /// <param name="currentUserId">The current user id that will be used for testing objects.</param>
        public UserService(string currentUserId) : base(new BaseServiceErrorHandler(UserServiceConstants.LOG))
        {
            // Setup the external resources.
            _userPersistence = ConfigurationConstants.DI.GetService<IMultiUserRepositoryWithSelector>();
            _notification = new NotificationClient(null);

            // Set the user id.
            _currentUserId = currentUserId;

            // Validate running start logic.
            ValidateArgs();

            // Finish setting up user persistence.
            _userPersistence.SetRepositorySelector(this);
        }



        /// <summary>
        /// Validates that the parameters are OK.
        /// </summary>
        private void ValidateArgs()
        {
            // Validate the parameters.
            Validation.Ck((v) =>
            {
                v.NullFatal("The user persistence has not been setup for dependency injection.", _userPersistence);
                // An empty id fails this check, so this constructor only builds services bound to
                // a user.
                v.NullOrEmpty("The current user Id cannot be nul or empty.", _currentUserId);
            });
        }
        #endregion




        #region Api Methods
        /// <summary>
        /// The current user that is being working with. This is what determines a legacy or new repo is used.
        /// </summary>
        public string CurrentUserId
        {
            get { return _currentUserId; }
            // Setting this changes which repository UseRepository picks for later calls, because
            // routing falls back to the current user when no id is given.
            set { _currentUserId = value; }
        }



        /// <summary>
        /// Performs a health check.
        /// </summary>
        /// <returns>Status Result Of Health Check.</returns>
        public async Task<ConfigurationConstants.HealthCheckEnum> HealthCheckAsync()
        {
            return await _userPersistence.HealthCheckAsync().ConfigureAwait(false);
        } 




        /// <summary>
        /// Retrieves the current desktop user for this system.
        /// </summary>
        /// <returns>The current desktop user for this system.</returns>
        public ServiceReturn<AuthUser> GetCurrentUser()
        {
            // The result starts as Error and only becomes Success after the lookup returns, so any
            // exception leaves the caller an Error result rather than a throw.
            ServiceReturn<AuthUser> ret = new ServiceReturn<AuthUser>(Constants.RetValEnum.Error);

            try
            {
                // Validate the parameters.
                Validation.Ck((v) =>
                {
                    // A service built with the parameterless constructor has no current user, so
                    // this fails until CurrentUserId is set.
                    v.NullOrEmpty("The current user ID is not set. The system was probably initialized for client credentials, or it just wasn't set.",
                        _currentUserId);
                });

                // Retrieve the user.
                ret.Return = _userPersistence.GetCurrentUser(_currentUserId);
                ret.Status = Constants.RetValEnum.Success;
            }

            // If unhandled exception.
            catch(Exception ex)
            {
                HandleError(ex, ret);
            }

            // Return the result.
            return ret;
        }





        /// <summary>
        /// Retrieves the current desktop user for this system.
        /// </summary>
        /// <returns>The current desktop user for this system.</returns>
        public async Task<ServiceReturn<AuthUser>> GetCurrentUserAsync()
        {
            try
            {
                // Validate the parameters.
                string userId = _currentUserId; 
                Validation.Ck((v) =>
                {
                    v.NullOrEmpty("The current user ID is not set. The system was probably initialized for client credentials, or it just wasn't set.", userId);
                });

                // Return the user.
                return new ServiceReturn<AuthUser>(Constants.RetValEnum.Success, 
                        await _userPersistence.GetCurrentUserAsync(userId));
            }

            // If unhandled exception.
            catch(Exception ex)
            {
                ServiceReturn<AuthUser> ret = new ServiceReturn<AuthUser>(Constants.RetValEnum.Error);
                HandleError(ex, ret);
                return ret;
            }
        }




        /// <summary>
        /// Determines if the currently logged in user can modify their information based on their user type.
        /// </summary>
        /// <returns>True if the user can be modified.</returns>
        public ServiceReturn<RefConverter<bool>> CanUpdateCurrentUser()
        {
            // A failed lookup leaves the result as Error with Value false, without reaching
            // CheckUserForUpdate.
            ServiceReturn<AuthUser> userRet = GetCurrentUser();
            ServiceReturn<RefConverter<bool>> ret = new ServiceReturn<RefConverter<bool>>(
                Constants.RetValEnum.Error, new RefConverter<bool>(false));

            // Finish computing the return value.
            try
            {
                // Check the user for update.
                if (userRet.Successful)
                {
                    // This throws when the user may not be updated, so Value becomes true only
                    // when every rule in CheckUserForUpdate passes.
                    CheckUserForUpdate(userRet.Return);
                    ret.Return.Value = true;
                    ret.Status = Constants.RetValEnum.Success;
                }
            }

            // If unhandled exception.
            catch (Exception ex)
            {
                HandleError(ex, ret);
            }

            // Return the value.
            return ret;
        }




        /// <summary>
        /// Retrieves a user based on user Id.
        /// </summary>
        /// <param name="userid">The user to retrieve.</param>
        /// <returns>The user requested.</returns>
        public async Task<ServiceReturn<AuthUser>> GetUserAsync(string userid)
        {
            ServiceReturn<AuthUser> ret = new ServiceReturn<AuthUser>(Constants.RetValEnum.Error);

            try
            {
                // Validate the parameters.
                Validation.Ck((v) =>
                {
                    v.NullOrEmpty("The AuthUser ID must not be null or empty.", userid);
                });

                // Retrieve the user.
                ret.Return = await _userPersistence.GetCurrentUserAsync(userid);
                ret.Status = Constants.RetValEnum.Success;
            }

            // If unhandled exception.
            catch (Exception ex)
            {
                HandleError(ex, ret);
            }

            return ret;
        }




        /// <summary>
        /// Validates user credentials.
        /// </summary>
        /// <param name="userName">The user name to check.</param>
        /// <param name="password">The password for the user to check.</param>
        /// <returns>A retrieved user if credentials are valid.</returns>
        public async Task<ServiceReturn<AuthUser>> ValidateUserCredentialsAsync(string userName, string password)
        {
            ServiceReturn<AuthUser> ret = new ServiceReturn<AuthUser>(Constants.RetValEnum.Error);

            try
            {
                // Validate the parameters.
                Validation.Ck((v) =>
                {
                    v.NullOrEmpty("The AuthUser name must not be null or empty.", userName);
                });

                // Retrieve the user.
                ret.Return = await _userPersistence.GetUserByUserNameAndPasswordAsync(userName, password);
                ret.Status = Constants.RetValEnum.Success;
            }

            // If unhandled exception.
            catch (Exception ex)
            {
                HandleError(ex, ret);
            }

            return ret;
        }



        /// <summary>
        /// Retrieves the Group Resources of the current user.
        /// </summary>
        /// <returns>The Group Resources of the current user.</returns>
        public async Task<ServiceReturn<IEnumerable<GroupResource>>> GetCurrentUserGroupResourcesAsync()
        {
            ServiceReturn<AuthUser> userRet = await GetCurrentUserAsync();
            ServiceReturn<IEnumerable<GroupResource>> ret = new ServiceReturn<IEnumerable<GroupResource>>(Constants.RetValEnum.Error);

            // Finish computing the return value.
            try
            {
                // Ensure the current user was retrieved.
                if (!userRet.StatusEquals(Constants.RetValEnum.Success))
                {
                    // Errors from the failed user lookup are carried into this exception so the
                    // caller sees why the group could not be resolved.
                    throw new OperationException("Error getting curent AuthUser.", userRet.GetErrors());
                }

                // Get the Group Resources of the current user
                ret = await GetGroupResourcesAsync(userRet.Return.GroupId);
            }

            // If unhandled exception.
            catch (Exception ex)
            {
                HandleError(ex, ret);
            }

            // Return the value.
            return ret;
        }


        /// <summary>
        /// Retrieves the Group Resources of the specified user.
        /// </summary>
        /// <param name="groupid">The user to select the Group Resources.</param>
        /// <returns>The Group Resources of the user.</returns>
        public async Task<ServiceReturn<IEnumerable<GroupResource>>> GetGroupResourcesAsync(string groupid)
        {
            ServiceReturn<IEnumerable<GroupResource>> ret = new ServiceReturn<IEnumerable<GroupResource>>(Constants.RetValEnum.Error);

            try
            {
                // Validate the parameters.
                Validation.Ck((v) =>
                {
                    v.NullOrEmpty("Group ID cannot be null or empty.", groupid);
                });

                // Retrieve the group resources.
                ret.Return = await _userPersistence.GetGroupResourcesAsync(groupid);
                ret.Status = Constants.RetValEnum.Success;
            }

            // If unhandled exception.
            catch (Exception ex)
            {
                HandleError(ex, ret);
            }

            // Give the group resources.
            return ret;
        }




        /// <summary>
        /// Retrieves the group that the currently logged in user is a part of.
        /// </summary>
        /// <returns>The user group that the currently logged in user is a part of.</returns>
        public async Task<ServiceReturn<Group>> GetCurrentUserGroupAsync()
        {
            ServiceReturn<AuthUser> userRet = await GetCurrentUserAsync();
            ServiceReturn<Group> ret = new ServiceReturn<Group>(Constants.RetValEnum.Error);

            // Finish computing the return value.
            try
            {
                // Ensure the current user was retrieved.
                if (!userRet.StatusEquals(Constants.RetValEnum.Success))
                {
                    throw new OperationException("Error getting curent AuthUser.", userRet.GetErrors());
                }

                // Get the group of the current user
                ret = await GetGroupAsync(userRet.Return.GroupId);
            }

            // If unhandled exception.
            catch (Exception ex)
            {
                HandleError(ex, ret);
            }

            // Return the value.
            return ret;
        }


        /// <summary>
        /// Retrieves the group for a given AuthUser.
        /// </summary>
        /// <param name="groupid">The user to select the group.</param>
        /// <returns>The user group for a given user.</returns>
        public async Task<ServiceReturn<Group>> GetGroupAsync(string groupid)
        {
            ServiceReturn<Group> ret = new ServiceReturn<Group>(Constants.RetValEnum.Error);

            try
            {
                // Validate the parameters.
                Validation.Ck((v) =>
                {
                    v.NullOrEmpty("Group ID cannot be null or empty.", groupid);
                });

                // Retrieve the group.
                ret.Return = await _userPersistence.GetGroupAsync(groupid);
                ret.Status = Constants.RetValEnum.Success;
            }

            // If unhandled exception.
            catch (Exception ex)
            {
                HandleError(ex, ret);
            }

            // Give the group.
            return ret;
        }





        /// <summary>
        /// Updates a user in a system where that user can be updated. TrainingSystem does not support updates to some integrated back ends.
        /// </summary>
        /// <param name="userToUpdate">The user context to update.</param>
        public async Task<ServiceReturnNoRet> UpdateUserAsync(AuthUser userToUpdate)
        {
            // Setup the default return value.
            ServiceReturnNoRet ret = new ServiceReturnNoRet(Constants.RetValEnum.Error);

            // Finish computing the return value.
            try
            {
                // Validate the parameters.
                Validation.Ck((v) =>
                {
                    v.Null("The user to update cannot be null.", userToUpdate);
                });

                // Check the user for update.
                CheckUserForUpdate(userToUpdate);

                // Update the user.
                await _userPersistence.UpdateUserAsync(userToUpdate);
                ret.Status = Constants.RetValEnum.Success;
               
            }

            // If unhandled exception.
            catch (Exception ex)
            {
                HandleError(ex, ret);
            }

            // Return the value.
            return ret;
        }

        /// <summary>
        /// Determines the username by email or username by email and notifies the system and user by the email.
        /// </summary>
        /// <param name="toFind">The requested user to forgot values.</param>
        /// <param name="messageContext">The email message context.</param>
        public async Task<ServiceReturnNoRet> RetrieveForgottenUserAsync(AuthUser toFind, NotificationConstants.MessageContextTypeEnum messageContext)
        {
            // Setup the default return value.
            ServiceReturnNoRet ret = new ServiceReturnNoRet(Constants.RetValEnum.Error);

            // Finish computing the return value.
            try
            {
                // This throws before any lookup when the request lacks enough detail, and the
                // catch below turns that into an Error result.
                ValidateForgotUserRequest(toFind, messageContext);

                // The default search type is passed rather than EqualTo, which is the default used
                // by FindAuthUsersAsync.
                IEnumerable<AuthUser> foundUsers = await _userPersistence.FindUsersAsync(toFind,
                    default(FindTypeEnum), null);

                // Ensure there is a user found.
                if (foundUsers.Count() > 0)
                {
                    AuthUser firstUser = foundUsers.First();
                    // Attributes are loaded before the checks below, because the search result may
                    // not carry the e-mail or phone values.
                    await _userPersistence.HydrateUserAttributesAsync(firstUser);

                    // Send the email.
                    if (foundUsers.First().HasAttribute(UserAttributeEnum.Email))
                    {
                        await _notification.NotifyAsync<AuthUser>(CreateNotificationRequest(foundUsers.First(), 
                            messageContext, UserAttributeEnum.Email));
                        // Either channel succeeding marks the request a success; a user with
                        // neither attribute gets no message and an Error result.
                        ret.Status = Constants.RetValEnum.Success;
                    }

                    // Send the SMS.
                    if (foundUsers.First().HasAttribute(UserAttributeEnum.CellPhoneNumber) &&
                        (
                            messageContext == NotificationConstants.MessageContextTypeEnum.PasswordReset
                        ||
                            messageContext == NotificationConstants.MessageContextTypeEnum.ForgotUserName
                        ))
                    {
                        await _notification.NotifyAsync<AuthUser>(CreateNotificationRequest(foundUsers.First(), messageContext, 
                            UserAttributeEnum.CellPhoneNumber));
                        ret.Status = Constants.RetValEnum.Success;
                    }
                }
            }

            // If unhandled exception.
            catch (Exception ex)
            {
                HandleError(ex, ret);
            }

            return ret;
        }


        /// <summary>
        /// Validates the reset user request.
        /// </summary>
        /// <param name="toFind"></param>
        /// <param name="messageContext"></param>
        private void ValidateForgotUserRequest(AuthUser toFind, NotificationConstants.MessageContextTypeEnum messageContext)
        {
            // Each check below appends its own reason, so a failed request reports every missing
            // or invalid detail at once.
            string errorString = string.Empty;

            // Ensure the user is valid.
            Validation.Ck((v) =>
            {
                v.NullThrow("The auth user to handle forgot user request cannot be null.", toFind);
            });

            // Do some basic checking to ensure enough info is supplied.
            if (messageContext == NotificationConstants.MessageContextTypeEnum.PasswordReset)
            {
                // The checks short-circuit, so a user name alone is enough and later validators do
                // not run or add errors.
                if (!IsResetWithUserName(toFind, ref errorString) &&
                    !IsResetWithEmail(toFind, ref errorString) &&
                    !IsResetWithOtherFields(toFind, ref errorString))
                {
                    throw new ValidationException("The username or email or user details must be provided to do a password reset. " + 
                        "Errors: " + errorString + ".");
                }
            }
        }


        /// <summary>
        /// Determines if other fields are valid for a reset operation.
        /// </summary>
        /// <param name="toFind">The information to find for the reset.</param>
        /// <param name="errorString">The error to append if needed.</param>
        /// <returns></returns>
        private bool IsResetWithOtherFields(AuthUser toFind, ref string errorString)
        {
            // Each validator is set only when its attribute is present, and the checks below read
            // Valid only after HasAttribute is true, so a null validator is never read.
            AbstractValidatorMask businessPhoneValidator = null;
            AbstractValidatorMask cellPhoneValidator = null;

            // Check for a valid phone number.
            if (toFind.HasAttribute(UserAttributeEnum.BusinessPhoneNumber))
            {
                businessPhoneValidator = MaskBuilder<PhoneValidatorMask>.Validate(
                    toFind.AttributeValue(UserAttributeEnum.BusinessPhoneNumber));

                if (!businessPhoneValidator.Valid)
                {
                    errorString += businessPhoneValidator.ValidationErrorsString;
                }
            }


            // Check for a valid phone number.
            if (toFind.HasAttribute(UserAttributeEnum.CellPhoneNumber))
            {
                cellPhoneValidator = MaskBuilder<PhoneValidatorMask>.Validate(
                        toFind.AttributeValue(UserAttributeEnum.CellPhoneNumber));

                if (!cellPhoneValidator.Valid)
                {
                    errorString += cellPhoneValidator.ValidationErrorsString;
                }
            }



            // Check that both the first name and last name are present.
            if (!string.IsNullOrEmpty(toFind.LastName) &&
                !string.IsNullOrEmpty(toFind.FirstName))
            {
                // Check a phone number providied and associated with a group. Validation template for other info should not go to the front-end.
                if ((toFind.HasAttribute(UserAttributeEnum.BusinessPhoneNumber) && businessPhoneValidator.Valid) ||
                    (toFind.HasAttribute(UserAttributeEnum.CellPhoneNumber) && cellPhoneValidator.Valid))
                {
                    // Ensure there is a group.
                    if (!string.IsNullOrEmpty(toFind.GroupId))
                    {
                        return true;
                    }
                }
            }

            // Return the false flag.
            return false;
        }




        /// <summary>
        /// Determines if this is a valid system user reset with email.
        /// </summary>
        /// <param name="toFind">The information to find for the reset.</param>
        /// <param name="errorString">The error to append if needed.</param>
        /// <returns></returns>
        private bool IsResetWithEmail(AuthUser toFind, ref string errorString)
        {
            AbstractValidatorMask toTest = null;

            // Check for a valid email.
            if (toFind.HasAttribute(UserAttributeEnum.Email))
            {
                toTest = MaskBuilder<EmailValidatorMask>.Validate(
                    toFind.AttributeValue(UserAttributeEnum.Email));
                // Validation errors are appended even when the e-mail is valid, so the string
                // grows only with what the mask reports.
                errorString += toTest.ValidationErrorsString;
            }

            // Return the check.
            return toFind.HasAttribute(UserAttributeEnum.Email) && toTest.Valid;
        }



        /// <summary>
        /// Determines if this is a valid system user reset with username.
        /// </summary>
        /// <param name="toFind">The information to find for the reset.</param>
        /// <param name="errorString">The error to append if needed.</param>
        /// <returns></returns>
        private bool IsResetWithUserName(AuthUser toFind, ref string errorString)
        {
            bool ret = false;

            if (string.IsNullOrEmpty(toFind.UserName))
            {
                errorString += "The username to reset cannot be null or empty.";
            }
            else
            {
                ret = true;
            }

            return ret;
        }



        /// <summary>
        /// Creates a notification request.
        /// </summary>
        /// <param name="authUser">The user to send information.</param>
        /// <param name="messageContext">The message context.</param>
        /// <param name="attribute">The attribut to send to.</param>
        /// <returns></returns>
        private NotificationRequest<AuthUser> CreateNotificationRequest(AuthUser authUser, 
            NotificationConstants.MessageContextTypeEnum messageContext, UserAttributeEnum attribute)
        {
            string address = string.Empty;
            NotificationConstants.NotificationMediumEnum notifyEnum = 
                NotificationConstants.NotificationMediumEnum.Email;

            // Setup for email.
            if (attribute == UserAttributeEnum.Email)
            {
                // The scheme is joined to the attribute value with a colon below, giving for
                // example "mailto:" followed by the e-mail address.
                address = "mailto";
                notifyEnum = NotificationConstants.NotificationMediumEnum.Email;
            }

            // Setup for SMS.
            else if (attribute == UserAttributeEnum.CellPhoneNumber)
            {
                address = "sms";
                notifyEnum = NotificationConstants.NotificationMediumEnum.SMS;
            }

            // Catch other exceptions.
            else
            {
                // Only e-mail and cell phone have a delivery scheme; any other attribute fails
                // before a request is built.
                throw new ValidationException("Unknown user attribute enum for notification: " + attribute.ToString() + ".");
            }


            // Create the request.
            return new NotificationRequest<AuthUser>()
            {
                NotificationMedium = notifyEnum,
                MessageContext = messageContext,
                Payload = authUser,
                Sender = new Address()
                {
                    AddressUri = new Uri(UserServiceConstants.NO_REPLY_EMAIL_ADDRESS)
                },
                Receiver = new Address()
                {
                    AddressUri = new Uri(address + ":" + authUser.AttributeValue(attribute))
                }
            };
        }
        #endregion





        #region Helpers
        /// <summary>
        /// Finds users in a repository
        /// </summary>
        /// <param name="toFind">The user to find.</param>
        /// <param name="searchType">The search type.</param>
        /// <param name="pagingContext">An optional paging context to page information.</param>
        /// <returns>The users that exist or none ifnone found.</returns>
        public async Task<ServiceReturn<IEnumerable<AuthUser>>> FindAuthUsersAsync(AuthUser toFind, FindTypeEnum searchType = FindTypeEnum.EqualTo, PagingContext pagingContext = null)
        {
            // The result starts with an empty list, so a failed search yields no users rather than
            // null.
            ServiceReturn<IEnumerable<AuthUser>> ret = new ServiceReturn<IEnumerable<AuthUser>>(Constants.RetValEnum.Error, 
                new List<AuthUser>());

            try
            {
                ret.Return = await _userPersistence.FindUsersAsync(toFind, searchType, pagingContext);
                ret.Status = Constants.RetValEnum.Success;
            }

            // If unhandled exception.
            catch (Exception ex)
            {
                HandleError(ex, ret);
            }

            return ret;
        }




        /// <summary>
        /// Notifies the user with the given notification.
        /// </summary>
        /// <param name="userToNotify">The user to notify.</param>
        /// <param name="notification">The notification to send.</param>
        /// <returns>The user to notify.</returns>
        public async Task<ServiceReturnNoRet> NotifyUserAsync(AuthUser userToNotify, NotificationRequest<AuthUser> notification)
        {
            // This picks the generic overload with AuthUser as the payload type; userToNotify is
            // passed on but only the request is sent.
            return await NotifyUserAsync<AuthUser>(userToNotify, notification);
        }


        /// <summary>
        /// Notifies the user with the given notification.
        /// </summary>
        /// <typeparam name="TPayloadType">Payload type.</typeparam>
        /// <param name="userToNotify">The user to notify.</param>
        /// <param name="notification">The notification to send.</param>
        /// <returns>The user to notify.</returns>
        public async Task<ServiceReturnNoRet> NotifyUserAsync<TPayloadType>(AuthUser userToNotify, NotificationRequest<TPayloadType> notification) where TPayloadType : class, new()
        {
            ServiceReturnNoRet ret = new ServiceReturnNoRet(Constants.RetValEnum.Error);

            try
            {
                // The request already carries its receiver, so the user argument plays no part in
                // where the message goes.
                await _notification.NotifyAsync(notification);
                ret.Status = Constants.RetValEnum.Success;
            }

            // If unhandled exception.
            catch (Exception ex)
            {
                HandleError(ex, ret);
            }

            return ret;
        }







        /// <summary>
        /// Checks the user for an update.
        /// </summary>
        /// <param name="userToUpdate">The user to update.</param>
        private void CheckUserForUpdate(AuthUser userToUpdate)
        {
            // Handle legacy databases not being updateable.
            if (userToUpdate.AuthSystem != AuthSystemEnum.Authentication)
            {
                throw new OperationException("Error updating user with UserId: " + userToUpdate.Id + ". Only users, retrieved from the database, can be updated.");
            }

            // Handle Legacy Client Credentials not being updateable.
            if (userToUpdate.AuthSystem == AuthSystemEnum.Unknown)
            {
                throw new OperationException("Error updating user with UserId: " + userToUpdate.Id + ". Users from an unknown authentication system cannot be updated.");
            }

            // Handles EOL users that cannot be updated.
            if (!userToUpdate.CanBeModified)
            {
                throw new OperationException("Error updating user with UserId: " + userToUpdate.Id + ". This user is of a type that cannot be modified.");
            }
        }
        #endregion




        #region Repository Selectors
        /// <summary>
        /// Determines if the given repository should be used for the user.
        /// </summary>
        /// <param name="userRepositoryToCheck">The repository to check.</param>
        /// <param name="userIdToCheck">The user to check for repo.</param>
        /// <returns>True if the repository should be used, false otherwise.</returns>
        public bool UseRepository([ValidatedNotNull] IUserRepository userRepositoryToCheck, string userIdToCheck = null)
        {
            // Return true if the system is just on a Legacy DB.
            if (userRepositoryToCheck.RepositoryDatasource == UserServiceConstants.RepositoryDatasourceEnum.LegacyDB)
            {
                // A legacy repository accepts every user, so the user id lookups below are skipped
                // for it and GetCurrentUser is never called on this path.
                return true;
            }

            // A REST repository passes the call to the server, which picks the tables for the user itself.
            if (userRepositoryToCheck.RepositoryDatasource == UserServiceConstants.RepositoryDatasourceEnum.Rest) return true;

            // Get the current user id if not set.
            if (string.IsNullOrWhiteSpace(userIdToCheck))
            {
                // With no id passed, the current user decides; if that lookup fails or the id is
                // empty, the check below routes the call to legacy.
                ServiceReturn<AuthUser> userRet = GetCurrentUser();

                if (userRet.Successful && userRepositoryToCheck != null)
                {
                    userIdToCheck = userRet.Return?.Id;
                }
            }

            // Return legacy if no user id.
            if (string.IsNullOrWhiteSpace(userIdToCheck))
            {
                // An unknown user always goes to legacy, so every repository of the legacy
                // datasource answers true for it and the new repository is also told true here.
                return true;
            }


            // Check if the user exists in legacy database. Dont confuse with check exists in legacy, which is internal processing.
            if(AuthUserHelper.UserInLegacyTables(userIdToCheck))
            {
                // A user found in the legacy tables is served only by the legacy repository, so
                // this returns true for the legacy repository and false for any other.
                return userRepositoryToCheck.RepositoryDatasource == UserServiceConstants.RepositoryDatasourceEnum.LegacyDB;
            }

            // Return true if its in a new database.
            if(AuthUserHelper.UserInNewTables(userIdToCheck))
            {
                // A user found only in the new tables is served only by the new repository; the
                // legacy check above runs first, so a user in both kinds of table resolves to
                // legacy.
                return userRepositoryToCheck.RepositoryDatasource == UserServiceConstants.RepositoryDatasourceEnum.NewDB;
            }

            // Return legacy by default.
            return true;
        }
        #endregion




        #region Pin
        /// <summary>
        /// Submits a request to generate a pin for the systems lost pin operation.
        /// </summary>
        /// <param name="userId">The user to generate the pin for.</param>
        /// <param name="notificationMode">The notification mode to send the pin on.</param>
        public async Task<ServiceReturnNoRet> GeneratePinAsync(string userId, NotificationMedium notificationMode)
        {
            try
            {
                await _userPersistence.GeneratePinAsync(userId, notificationMode, _notification);
                return new ServiceReturnNoRet(Constants.RetValEnum.Success);
            }
            catch (Exception ex)
            {
                ServiceReturnNoRet ret = new ServiceReturnNoRet(Constants.RetValEnum.Error);
                HandleError(ex, ret);
                return ret;
            }
        }
        #endregion




        #region Password Change
        /// <summary>
        /// Submits a request for the user to change their password.
        /// </summary>
        /// <param name="request">The change password request.</param>
        public async Task<ServiceReturnNoRet> ChangePasswordAsync(ChangePasswordRequest request)
        {
            try
            {
                string currentUserId = CurrentUserId;

                if (string.IsNullOrWhiteSpace(currentUserId))
                {
                    // With no current user the repository has to identify the user from the
                    // request itself.
                    await _userPersistence.ChangePasswordAsync(request);
                }
                else
                {
                    await _userPersistence.ChangePasswordAsync(currentUserId, request);
                }

                return new ServiceReturnNoRet(Constants.RetValEnum.Success);
            }
            catch (Exception ex)
            {
                ServiceReturnNoRet ret = new ServiceReturnNoRet(Constants.RetValEnum.Error);
                HandleError(ex, ret);
                return ret;
            }
        }
        #endregion




        #region Change Username
        /// <summary>
        /// Submits a request for the user to change their username.
        /// </summary>
        /// <param name="username">The new username to change to</param>
        public async Task<ServiceReturnNoRet> ChangeUsernameAsync(string username)
        {
            try
            {
                string currentUserId = CurrentUserId;

                // The current id is passed even when it is empty, and the repository decides how
                // to handle that.
                await _userPersistence.ChangeUsernameAsync(currentUserId, username);

                return new ServiceReturnNoRet(Constants.RetValEnum.Success);
            }
            catch (Exception ex)
            {
                ServiceReturnNoRet ret = new ServiceReturnNoRet(Constants.RetValEnum.Error);
                HandleError(ex, ret);
                return ret;
            }
        }
        #endregion




        #region Retrieve Username
        /// <summary>
        /// Retrieves a username by email.
        /// </summary>
        /// <param name="email">The email to lookup.</param>
        public async Task<ServiceReturnNoRet> RetrieveUsername(string email)
        {
            try
            {
                // The repository finds the user and sends the message through the shared client,
                // so this method only reports whether that finished without throwing.
                await _userPersistence.RetrieveUsername(email, _notification);

                return new ServiceReturnNoRet(Constants.RetValEnum.Success);
            }
            catch (Exception ex)
            {
                ServiceReturnNoRet ret = new ServiceReturnNoRet(Constants.RetValEnum.Error);
                HandleError(ex, ret);
                return ret;
            }
        }
        #endregion




        #region Redact Identity
        /// <summary>
        /// Looks up an identity with some details redacted from search text; any repository failure
        /// comes back as an Error result.
        /// </summary>
        public async Task<ServiceReturn<AuthUserRedactedIdentity>> GetRedactedIdentityAsync(string searchInfo)
        {
            try
            {
                AuthUserRedactedIdentity identity = await _userPersistence.GetRedactedIdentityAsync(searchInfo);

                return new ServiceReturn<AuthUserRedactedIdentity>(Constants.RetValEnum.Success, identity);
            }
            catch (Exception ex)
            {
                ServiceReturn<AuthUserRedactedIdentity> ret = new ServiceReturn<AuthUserRedactedIdentity>(Constants.RetValEnum.Error);
                HandleError(ex, ret);
                return ret;
            }
        }
        #endregion
    }
}
