/*
 * Drives the forgot-username and forgot-password screens. Each network action calls the user
 * service and turns the outcome into bindable flags and messages for the view; the lookup and the
 * username reminder first obtain a client token from the token builder in the DI container. For a
 * password reset, GetRedactedUserAsync finds a masked email and phone for a search string and
 * keeps that identity. A caller then passes its Id to GeneratePinAsync, together with the chosen
 * NotificationMedium. For a username reminder, GetUsernameCommand sends the address held in Email,
 * and IsBusy keeps the lookup and the reminder from overlapping.
 */
using Common.Configuration;
using Common.Error.Exceptions;
using Common.Notification;
using static Common.Service.Constants;
using IdentityModel.Client;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.User;
using Xamarin.Forms;

namespace MilaTor.ViewModels
{
    class ForgotUNPWViewModel : BaseViewModel
    {
        private UserService _userService;
        private string _returnMessage;
        private string _errorMessage;
        private string _pin;
        private string _redactedEmail;
        private string _redactedPhone;
        private string _redactedUserId;

        private bool _requestSent;
        private bool _redeactedUserFound;
        private bool _redactedUserHydrated;
        private ITokenBuilder _tokenBuilder;

        /// <summary>
        /// Becomes true only after the server accepts a username reminder; nothing here sets it
        /// back to false.
        /// </summary>
        public bool RequestSent
        {
            get => _requestSent;
            set => SetProperty(ref _requestSent, value);
        }

        /// <summary>
        /// Set true when a lookup returns a masked email or phone and false when the lookup fails.
        /// A successful lookup with neither value leaves it unchanged.
        /// </summary>
        public bool RedactedUserFound
        {
            get => _redeactedUserFound;
            set => SetProperty(ref _redeactedUserFound, value);
        }

        /// <summary>
        /// Separates a successful lookup that carried contact details (true) from one that carried
        /// neither (false). Failed lookups do not touch it.
        /// </summary>
        public bool RedactedUserHydrated
        {
            get => _redactedUserHydrated;
            set => SetProperty(ref _redactedUserHydrated, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public string RedactedEmail
        {
            get => _redactedEmail;
            set => SetProperty(ref _redactedEmail, value);
        }
        public string RedactedPhone
        {
            get => _redactedPhone;
            set => SetProperty(ref _redactedPhone, value);
        }
        public string RedactedUserId
        {
            get => _redactedUserId;
            set => SetProperty(ref _redactedUserId, value);
        }

        /// <summary>
        /// Created on first use and reused for every call from this view model.
        /// </summary>
        private UserService UserService
        {
            get
            {
                if (_userService == null)
                {
                    _userService = new UserService();
                }
                return _userService;
            }
        }

        /// <summary>
        /// Resolved from the application's DI container on first use and reused afterwards.
        /// </summary>
        private ITokenBuilder TokenBuilder
        {
            get
            {
                if (_tokenBuilder == null)
                {
                    _tokenBuilder = ConfigurationConstants.DI.GetService<ITokenBuilder>();
                }
                return _tokenBuilder;
            }
        }

        /// <summary>
        /// Backs Username and Email. The address for a username reminder is stored as an Email
        /// attribute on this otherwise empty user.
        /// </summary>
        AuthUser _user = new AuthUser();
        /// <summary>
        /// Replaced by the identity found in GetRedactedUserAsync; until then it is an empty
        /// instance rather than null.
        /// </summary>
        AuthUserRedactedIdentity _authUserRedacted = new AuthUserRedactedIdentity();

        public ForgotUNPWViewModel()
        {
            Title = "Forgot Username or Password";
            // Wraps the async method so the view can bind to it. Exceptions raised inside its try
            // block become message text there.
            GetUsernameCommand = new Command(async () => await ExecuteGetUsernameCommand());
        }

        /// <summary>
        /// Looks up masked contact details for searchString. A token error stops here with its
        /// description in ErrorMessage, and the finally block still clears IsBusy. On success the
        /// identity counts as found only if it has a masked email or phone. For example, an
        /// identity with an email and an empty phone fills RedactedEmail, leaves RedactedPhone
        /// empty and sets both flags true.
        /// </summary>
        public async Task GetRedactedUserAsync(string searchString)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                var tknResponse = await TokenBuilder.SetOrGetClientTokenAsync();

                if (tknResponse.IsError)
                {
                    ErrorMessage = tknResponse.ErrorDescription;
                    return;
                }

                var userResponse = await UserService.GetRedactedIdentityAsync(searchString);
                // Both the error list and the status must agree. A reply with no errors but
                // another status takes the failure branch.
                if (userResponse.NoErrors && userResponse.StatusEquals(RetValEnum.Successful))
                {

                    if (!string.IsNullOrEmpty(userResponse.Return.RedactedEmail) || !string.IsNullOrEmpty(userResponse.Return.RedactedMobilePhone))
                    {
                        RedactedUserFound = true;
                        RedactedUserHydrated = true;
                        AuthUserRedacted = userResponse.Return;
                        RedactedEmail = userResponse.Return.RedactedEmail;
                        RedactedPhone = userResponse.Return.RedactedMobilePhone;
                        RedactedUserId = userResponse.Return.Id;
                    }
                    else
                    {
                        RedactedUserHydrated = false;
                    }

                }
                else
                {
                    var errorReturn = BaseErrorException.GetExceptionErrors(userResponse.GetErrors());
                    // A failed lookup only clears RedactedUserFound; ErrorMessage keeps its
                    // previous value.
                    RedactedUserFound = false;
                }
            }
            catch (Exception e)
            {
                // The exception text goes to both message properties so either binding shows it.
                ReturnMessage = BaseErrorException.GetExceptionError(e);
                ErrorMessage = BaseErrorException.GetExceptionError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Asks the server to send a PIN for userId by the current NotificationMedium, which must
        /// be set beforehand. Unlike the lookup, it neither checks IsBusy nor requests a client
        /// token first.
        /// </summary>
        public async Task GeneratePinAsync(string userId)
        {
            var userCheck = await UserService.GeneratePinAsync(userId, NotificationMedium);
            if (userCheck.NoErrors && userCheck.StatusEquals(RetValEnum.Successful))
            {
                ReturnMessage = "Pin was sent";
            }
            else
            {
                var errors = BaseErrorException.GetExceptionErrors(userCheck.GetErrors());

                // Only error text containing "Bad Request" produces the retry-interval message.
                // Other failures leave the messages as they were.
                if (!string.IsNullOrEmpty(errors) && errors.Contains("Bad Request"))
                {
                    _errorMessage = "There was an error processing your request. If the problem persists please contact your administrator. Password can only be reset once every 20 minutes.";
                }
            }
        }

        public NotificationConstants.MessageContextTypeEnum MessageContext { get; set; }

        public NotificationMedium NotificationMedium { get; set; }

        public Command GetUsernameCommand { get; set; }

        public AuthUserRedactedIdentity AuthUserRedacted
        {
            get
            {
                return _authUserRedacted;
            }
            set
            {
                _authUserRedacted = value;
            }
        }

        public string Username
        {
            get => _user.UserName;
            set => _user.UserName = value;
        }
        /// <summary>
        /// Reads as an empty string when the user has no Email attribute. Setting it adds the
        /// attribute or replaces the existing value.
        /// </summary>
        public string Email
        {
            get => _user.HasAttribute(UserAttributeEnum.Email) == false ? string.Empty : _user.AttributeValue(UserAttributeEnum.Email);
            set => _user.AddOrReplaceAttributeValue(UserAttributeEnum.Email, value);
        }

        public string ReturnMessage
        {
            get => _returnMessage;
            set => SetProperty(ref _returnMessage, value);
        }

        /// <summary>
        /// Requests a username reminder for Email, following the same busy check, client token and
        /// service call as the lookup. On failure, the reply's status rather than its error text
        /// becomes ErrorMessage.
        /// </summary>
        public async Task ExecuteGetUsernameCommand()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                var tknResponse = await TokenBuilder.SetOrGetClientTokenAsync();

                if (tknResponse.IsError)
                {
                    // Here the token error code is shown instead of its description.
                    ErrorMessage = tknResponse.Error;
                    return;
                }
                var request = await UserService.RetrieveUsername(Email);
                if (request.NoErrors && request.StatusEquals(RetValEnum.Successful))
                {
                    RequestSent = true;
                }
                else
                {
                    ErrorMessage = request.Status.ToString();
                }
            }
            catch (Exception e)
            {
                ReturnMessage = BaseErrorException.GetExceptionError(e);
                ErrorMessage = BaseErrorException.GetExceptionError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
