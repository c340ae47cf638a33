/*
 * Backs a screen where the user enters an email to look up a user. FetchUserCommand runs the
 * lookup through the user service. On success it navigates to ProfilePage through the navigation
 * service taken from App; otherwise the reply's errors appear in ErrorMessage. IsBusy prevents
 * overlapping lookups.
 */
using System;
using Xamarin.Forms;
using TrainingSystem.Domain.Services.User;
using System.Security;
using TrainingSystem.Domain.Models;
using static Common.Service.Constants;
using Common.Service;
using Common.Error.Exceptions;
using MilaTor.Scripts;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;

namespace MilaTor.ViewModels
{
    class ProfileEditUserNameViewModel : BaseViewModel
    {
        private UserService _userService;
        private readonly INavigationService _navigationService;

        private AuthUser requestedUser;

        private bool userExists;

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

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

        public Command FetchUserCommand { get; private set; }

        /// <summary>
        /// Public field backing ErrorMessage. Writes that go straight to the field raise no change
        /// notification.
        /// </summary>
        public string _errorMessage = string.Empty;
        /// <summary>
        /// Starts as an empty string, which the fetch command treats as no input.
        /// </summary>
        private string _email = string.Empty;

        public ProfileEditUserNameViewModel()
        {
            Title = "Edit User Name";
            _navigationService = App.NavigationService;

            FetchUserCommand = new Command(async () => await ExecuteFetchUserCommand());
        }

        /// <summary>
        /// Only an exactly empty Email skips the lookup and shows a message. A null Email is not
        /// equal to string.Empty and is passed to the service. The finally block clears IsBusy on
        /// every path.
        /// </summary>
        private async Task ExecuteFetchUserCommand()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                if (Email != string.Empty)
                {
                    var results = await UserService.GetUserAsync(Email);


                    // Success is judged by the reply's Successful flag alone.
                    if (results.Successful)
                    {
                        await _navigationService.NavigateAsync("ProfilePage", true);
                    }
                    else
                    {
                        ErrorMessage = BaseErrorException.GetExceptionErrors(results.GetErrors());
                    }
                }
                else
                {
                    ErrorMessage = "The username was null...";
                }
            }
            catch (Exception e)
            {
                _errorMessage = BaseErrorException.GetExceptionError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
