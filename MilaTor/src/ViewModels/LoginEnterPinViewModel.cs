/*
 * Holds the identity chosen during a password reset and turns the PIN the user typed into a
 * password-change request for the next step. The request pairs the PIN with the identity's Id and
 * leaves the new password fields to be filled later.
 */
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.User;
using static Common.Service.Constants;
using Xamarin.Forms;
using Common.Error.Exceptions;

namespace MilaTor.ViewModels
{
    class LoginEnterPinViewModel : BaseViewModel
    {
        private UserService _userService;

        public UserService UserService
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

        private AuthUserRedactedIdentity _authUserRedacted;

        public AuthUserRedactedIdentity AuthUserRedactedIdentity
        {
            get => _authUserRedacted;
            set => SetProperty(ref _authUserRedacted, value);
        }

        private ChangePasswordRequest _changePasswordRequest;

        public ChangePasswordRequest ChangePasswordRequest
        {
            get { return _changePasswordRequest; }
            set { SetProperty(ref _changePasswordRequest, value); }
        }

        private string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        /// <summary>
        /// Assigns the field directly, so no change notification is raised during construction.
        /// </summary>
        public LoginEnterPinViewModel(AuthUserRedactedIdentity authUserRedacted)
        {
            _authUserRedacted = authUserRedacted;
        }

        /// <summary>
        /// Returns null and sets ErrorMessage when pin is null or empty. Otherwise it returns a new
        /// request with only Pin and UserId filled; the identity given to the constructor must be
        /// non-null here.
        /// </summary>
        public ChangePasswordRequest BuildPasswordRequest(string pin)
        {
            if (string.IsNullOrEmpty(pin))
            {
                ErrorMessage = "Pin was empty.";
                return null;
            }
            else
            {
                return new ChangePasswordRequest()
                {
                    Pin = pin,
                    UserId = AuthUserRedactedIdentity.Id,

                };
            }

        }
    }
}
