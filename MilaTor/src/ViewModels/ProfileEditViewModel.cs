/*
 * Supports editing the signed-in user's profile: changing the username, checking the current
 * password and changing the password. The user service works on a user id taken either from the
 * user given to the constructor or from the password request. Token builders come from the DI
 * container. ChangeUsername, AuthenticateCurrentUser and UpdatePassword return false when another
 * operation is running, and together with UpdateToken they turn exceptions into ErrorMessage text.
 */
using Common.Configuration;
using Common.Error.Exceptions;
using System;
using System.Threading.Tasks;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.User;
using Microsoft.Extensions.DependencyInjection;
using static Common.Service.Constants;

namespace MilaTor.ViewModels
{
    public class ProfileEditViewModel : BaseViewModel
    {
        private UserService _userService;

        /// <summary>
        /// Starts as an empty user so UpdatePassword can read its name and password before anything
        /// is loaded. The user-taking constructor replaces it.
        /// </summary>
        private AuthUser _user = new AuthUser();

        private ITokenBuilder _tokenBuilder;
        private string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public AuthUser User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        public ITokenBuilder TokenBuilder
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
        /// user must be non-null. Its Id is set as the service's current user id before any call.
        /// </summary>
        public ProfileEditViewModel(AuthUser user)
        {
            _user = user;
            UserService.CurrentUserId = user.Id;
        }

        /// <summary>
        /// Starts a token request without awaiting it; the constructor returns while the request is
        /// still running.
        /// </summary>
        public ProfileEditViewModel()
        {
            TokenBuilder.SetOrGetTokenAsync();        }

        /// <summary>
        /// Returns true only when the reply has no errors, a Successful status and a true
        /// Successful flag. Every exit clears IsBusy.
        /// </summary>
        public async Task<bool> ChangeUsername(string username)
        {
            if (IsBusy)
            {
                return false;
            }

            try
            {
                IsBusy = true;
                var returnVal = await UserService.ChangeUsernameAsync(username);
                if (returnVal.NoErrors && returnVal.StatusEquals(RetValEnum.Successful))
                {
                    IsBusy = false;
                    return returnVal.Successful;
                }
                else
                {
                    IsBusy = false;
                    return false;
                }
            }
            catch (Exception e)
            {
                ErrorMessage = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return false;
            }
        }

        /// <summary>
        /// Compares currentPass with the password held by the DI token builder, without any server
        /// call. Returns true only on an exact, case-sensitive match.
        /// </summary>
        public async Task<bool> AuthenticateCurrentUser(string currentPass)
        {
            if (IsBusy)
            {
                return false;
            }

            try
            {
                IsBusy = true;
                var token = ConfigurationConstants.DI.GetService<ITokenBuilder>();
                if (currentPass == token.CurrentPassword)
                {
                    IsBusy = false;
                    return true;
                }
                else
                {
                    IsBusy = false;
                    return false;
                }
            }
            catch (Exception e)
            {
                ErrorMessage = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return false;
            }
        }

        /// <summary>
        /// Revokes oldToken, copies its username and newPass onto a token builder from the DI
        /// container, then requests a token through TokenBuilder. A token error goes to the backing
        /// field, and an exception goes to ErrorMessage.
        /// </summary>
        public async Task UpdateToken(ITokenBuilder oldToken, string newPass)
        {
            try
            {
                var newtoken = ConfigurationConstants.DI.GetService<ITokenBuilder>();

                await oldToken.RevokeTokenAsync();

                newtoken.CurrentUsername = oldToken.CurrentUsername;
                newtoken.CurrentPassword = newPass;

                var tokenResponse = await TokenBuilder.SetOrGetTokenAsync();

                if (tokenResponse.IsError)
                {
                    _errorMessage = tokenResponse.Error;
                    return;
                }
            }
            catch (Exception e)
            {
                ErrorMessage = BaseErrorException.GetExceptionError(e);
                return;
            }
        }

        /// <summary>
        /// Makes sure a token exists for the user before changing the password. When User lacks a
        /// name or a password, the record for passwordRequest.UserId is loaded first and its
        /// credentials are used instead. Returns true whenever the reply has no errors, whatever
        /// its status.
        /// </summary>
        public async Task<bool> UpdatePassword(ChangePasswordRequest passwordRequest)
        {
            if (IsBusy)
            {
                return false;
            }

            try
            {
                ITokenBuilder tokenBuilder = ConfigurationConstants.DI.GetService<ITokenBuilder>();

                if(User.UserName != null && User.Password != null)
                {
                    tokenBuilder.CurrentUsername = User.UserName;
                    tokenBuilder.CurrentPassword = User.Password;
                }
                else
                {
                    // Pointing the service at the request's user makes GetCurrentUserAsync load
                    // that user.
                    UserService.CurrentUserId = passwordRequest.UserId;
                    var usr = await UserService.GetCurrentUserAsync();
                    User = (AuthUser)usr;
                    tokenBuilder.CurrentUsername = User.UserName;
                    tokenBuilder.CurrentPassword = User.Password;
                }
               
                // The token response is not inspected; the change request is sent in either case.
                var tokenResponse = await tokenBuilder.SetOrGetTokenAsync();
                var userId = passwordRequest.UserId;
                var request = await UserService.ChangePasswordAsync(passwordRequest);
                IsBusy = true;
                if (request.NoErrors)
                {
                    IsBusy = false;
                    return true;
                }
                else
                {
                    IsBusy = false;
                    return false;
                }
            }
            catch(Exception e)
            {
                ErrorMessage = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return false;
            }
        }

        public async Task GetVRCode()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {

            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
