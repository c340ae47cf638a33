/*
 * Completes a password reset. It takes the request built at the PIN step, adds the new password
 * and its confirmation, and sends it through the user service. PasswordReset and ErrorMessage
 * report the outcome to the view, and IsBusy blocks a second send while one is running.
 */
using Common.Error.Exceptions;
using static Common.Service.Constants;
using IdentityModel.Client;
using System;
using System.Threading.Tasks;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.User;
using Xamarin.Forms;

namespace MilaTor.ViewModels
{
    class LoginResetPasswordViewModel : BaseViewModel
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

        private ChangePasswordRequest _changePasswordRequest;

        public ChangePasswordRequest ChangePasswordRequest
        {
            get => _changePasswordRequest;
            set => SetProperty(ref _changePasswordRequest, value);
        }

        private string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        private bool _passwordReset;

        public bool PasswordReset
        {
            get => _passwordReset;
            set => SetProperty(ref _passwordReset, value);
        }

        /// <summary>
        /// The request must be non-null, because SendPasswordChangeRequest writes the passwords
        /// into it in place.
        /// </summary>
        public LoginResetPasswordViewModel(ChangePasswordRequest changePasswordRequest)
        {
            _changePasswordRequest = changePasswordRequest;
        }

        /// <summary>
        /// Rejects the call without contacting the server when either field is null or empty. This
        /// method does not compare pass with confirmation; both go to the service as given.
        /// </summary>
        public async Task SendPasswordChangeRequest(string pass, string confirmation)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                if (string.IsNullOrEmpty(pass) || string.IsNullOrEmpty(confirmation))
                {
                    ErrorMessage = "One of the password feilds was empty";
                }
                else
                {
                    ChangePasswordRequest.NewPassword = pass;
                    ChangePasswordRequest.ConfirmPassword = confirmation;

                    var request = await UserService.ChangePasswordAsync(ChangePasswordRequest);

                    // Success needs both no errors and a Successful status. Anything else sets
                    // PasswordReset false and shows a fixed message instead of the server's
                    // errors.
                    if (request.NoErrors && request.StatusEquals(RetValEnum.Successful))
                    {
                        PasswordReset = true;
                    }
                    else
                    {
                        request.GetErrors();
                        PasswordReset = false;
                        ErrorMessage = "There was an error updating your password, please try again.";
                    }
                }
            }
            catch (Exception e)
            {
                // The finally block clears IsBusy on every path, including the empty-field case.
                ErrorMessage = BaseErrorException.GetExceptionError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
