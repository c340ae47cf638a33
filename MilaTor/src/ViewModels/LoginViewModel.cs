/*
 * Signs a user in and out and keeps the signed-in user for later screens. UserLogin gives the
 * typed credentials to the token builder from the DI container, obtains a token and the user
 * details, and points the user service at the returned user id. It then loads the full user record
 * into User. The training service is built from User.Id on first use, so SubscribeToAWS must
 * follow a successful login. IsBusy keeps login, logout and push subscription from overlapping.
 */
using MilaTor.Helpers;
using MilaTor.Models;
using MilaTor.Scripts;
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using TrainingSystem.Domain.Models;
using static Common.Service.Constants;
using Common.Configuration;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using IdentityModel.Client;
using System.Threading;
using TrainingSystem.Domain.Services.User;
using TrainingSystem.Domain.Services.Training;
using Plugin.Connectivity;

namespace MilaTor.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Shown to the view; it changes to "Logged In" only after a successful token request.
        /// </summary>
        private string _loginResult = "Not Logged In";
        /// <summary>
        /// Receives the token error text on a failed login. As a plain field, changing it raises no
        /// change notification.
        /// </summary>
        public string _systemMesage = string.Empty;
        /// <summary>
        /// Receives exception messages from login, logout, subscription and user loading.
        /// </summary>
        public string _errorMessage = string.Empty;

        private string _fetchUserResult = "No data yet...";

        private IEnumerable<Course> _courses;

        public IEnumerable<Course> Courses { get; set; }

        public IEnumerable<Enrollment> Enrollments { get; set; }

        public CourseData[] CourseDataArray { get; set; }

        public AuthUser retUser { get; set; }

        private string _username;

        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }

        private string _password;

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public string LoginResult
        {
            get { return _loginResult; }
            set { SetProperty(ref _loginResult, value); }
        }

        private AuthUser _user;

        public AuthUser User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        private bool _isAuthenticated;

        public bool IsAuthenticated
        {
            get { return _isAuthenticated; }
            set { SetProperty(ref _isAuthenticated, value); }
        }

        private bool _isLoaded;

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set { SetProperty(ref _isLoaded, value); }
        }

        private ITokenBuilder _tokenBuilder;

        /// <summary>
        /// Resolved from the DI container on first use and reused afterwards.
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

        private UserService _service;

        private UserService Service
        {
            get
            {
                if (_service == null)
                {
                    _service = new UserService();
                }
                return _service;
            }
        }

        private TrainingService _trainingService;

        /// <summary>
        /// Built from User.Id on first use and kept, so User must already be loaded, as UserLogin
        /// does.
        /// </summary>
        private TrainingService TrainingService
        {
            get
            {
                if (_trainingService == null)
                {
                    _trainingService = new TrainingService(User.Id);
                }
                return _trainingService;
            }
        }

        private readonly INavigationService _navigationService;

        public LoginViewModel()
        {
            Title = "Login";
            // Takes the navigation service held by App at construction time.
            _navigationService = App.NavigationService;

        }

        /// <summary>
        /// Returns false without doing anything if another operation is running. A token error puts
        /// its text in _systemMesage and returns false before any user data is requested.
        /// </summary>
        public async Task<bool> UserLogin()
        {
            if (IsBusy)
            {
                return false;
            }

            try
            {
                IsBusy = true;

                //get token
                TokenBuilder.CurrentPassword = Password;
                TokenBuilder.CurrentUsername = Username;
                var tokenResponse = await TokenBuilder.SetOrGetTokenAsync();

                if (tokenResponse.IsError)
                {
                    _systemMesage = tokenResponse.Error;
                    IsBusy = false;
                    return false;
                }
                await TokenBuilder.CurrentUserDetailsAsync();
                LoginResult = "Logged In";
                IsAuthenticated = true;
                // Reads the backing field, which the TokenBuilder property has already filled
                // above.
                Service.CurrentUserId = _tokenBuilder.CurrentUserId;

                // The source is never cancelled, so the token only feeds the cancellation check in
                // GetCurrentUserAsync.
                var tkn = new CancellationTokenSource();
                User = await GetCurrentUserAsync(tkn.Token);

                IsBusy = false;
                // Returns true once the token step succeeded, even if loading the user record
                // produced null.
                return IsAuthenticated;
            }
            catch (Exception e)
            {
                // Clears the credentials so a failed attempt does not leave them on the token
                // builder.
                TokenBuilder.CurrentPassword = null;
                TokenBuilder.CurrentUsername = null;
                _errorMessage = e.Message;
                IsBusy = false;
                return false;
            }
        }

        /// <summary>
        /// Blanks the stored credentials before revoking, so they are cleared even if revocation
        /// throws.
        /// </summary>
        public async Task UserLogout()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                TokenBuilder.CurrentPassword = string.Empty;
                TokenBuilder.CurrentUsername = string.Empty;

                await TokenBuilder.RevokeTokenAsync();
                IsBusy = false;
            }
            catch (Exception e)
            {
                _errorMessage = e.Message;
                IsBusy = false;
            }
        }


        /// <summary>
        /// Registers endpoint for push notifications with the training service and returns the
        /// reply's Successful flag. It returns false when busy or when an exception occurs.
        /// </summary>
        public async Task<bool> SubscribeToAWS(string endpoint)
        {
            if (IsBusy)
            {
                return false;
            }

            try
            {
                IsBusy = true;
                var returnSub = await TrainingService.SetPushNotificationEndpoint(endpoint);

                IsBusy = false;
                return returnSub.Successful;
            }

            catch (Exception e)
            {
                _errorMessage = e.Message;
                IsBusy = false;
            }

            return false;
        }


        /// <summary>
        /// Loads the record for the user id set on the user service, stores it in User and also
        /// returns it. Any exception, including cancellation, is caught: the message is kept,
        /// IsBusy is cleared and null is returned.
        /// </summary>
        private async Task<AuthUser> GetCurrentUserAsync(CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();

                var user = await Service.GetCurrentUserAsync();
                User = (AuthUser)user;
                if (User != null)
                {
                    return User;
                }
                return null;

            }
            catch (Exception e)
            {
                _errorMessage = e.Message;
                IsBusy = false;
                return null;
            }
        }

        /// <summary>
        /// Runs a fixed development login. It logs whether the server is reachable, then requests a
        /// token and user details on a token builder resolved from the DI container. It returns
        /// true whatever the connectivity result or token response, and sets none of this view
        /// model's properties.
        /// </summary>
        public async Task<bool> DevUserLogin()
        {
            var returnCode = await IsServerReachableAndRunning();

            Console.WriteLine("Can Connect: " + returnCode.ToString());
            // first grab the token response

            var _tokenBuilder = ConfigurationConstants.DI.GetService<ITokenBuilder>();
            _tokenBuilder.CurrentUsername = "<dev-username>";
            _tokenBuilder.CurrentPassword = "<dev-password>";
            var tokenResponse = await _tokenBuilder.SetOrGetTokenAsync();
            await _tokenBuilder.CurrentUserDetailsAsync();


            var service = new TrainingService(_tokenBuilder.CurrentUserId);

            return true;
        }

        /// <summary>
        /// Returns false at once when the device reports no network. Otherwise it reports whether a
        /// fixed host answers on port 443 within 5000 ms.
        /// </summary>
        public async Task<bool> IsServerReachableAndRunning()
        {
            var connectivity = CrossConnectivity.Current;

            // first we check if we are connected to wifi, cell, etc
            if (!connectivity.IsConnected)
            {
                return false;
            }
            // now that we know we actually have network access, we ping the rest, which makes the 
            // timeout more aggressive
            return await connectivity.IsRemoteReachable("https://dev.identity.api.training.example", 443, 5000);
        }
    }
}
