/*
 * Backs a screen for changing a user's details. The name and contact properties read and write
 * straight through to the AuthUser held in _user, which construction seeds with a username. Email
 * maps to the Work_Email attribute, while Phone reads the home number first and falls back to the
 * work number. ExecuteUpdateUserCommand sends that user to UserService and reports the outcome in
 * ReturnMessage, or in ErrorMessage when the call throws. IsBusy keeps runs from overlapping.
 */
using MilaTor.Scripts;
using System;
using System.Threading.Tasks;

using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.User;

using Xamarin.Forms;
using TrainingSystem.Domain.Client;
using static Common.Notification.NotificationConstants;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Common.Configuration;
using Common.Service;
using Common.Error.Exceptions;

namespace MilaTor.ViewModels
{
    class ResetUNPWViewModel : BaseViewModel
    {
        UserService _userService;

        private AuthUser _user = new AuthUser();

        private string _returnMessage;
        public string ReturnMessage
        {
            get => _returnMessage;
            set => SetProperty(ref _returnMessage, value);
        }

        private string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        private bool _userExists = false;

        private bool UserExists
        {
            get => _userExists;
            set => SetProperty(ref _userExists, value);
        }

        /// <summary>
        /// Created on first use with the parameterless constructor and reused for later updates.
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
        /// Resolved from the DI container on every read; nothing is cached.
        /// </summary>
        private ITokenBuilder TokenBuilder => ConfigurationConstants.DI.GetService<ITokenBuilder>();

        public Command RetrieveUserCommand { get; set; }
        public Command UpdateUserCommand { get; set; }

        public MessageContextTypeEnum MessageContext { get; set; }

        /// <summary>
        /// Replacing the user here also changes what Username, FirstName, LastName, Email and Phone
        /// read and write.
        /// </summary>
        public AuthUser FoundUser
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// These forwarding properties write straight into the AuthUser without going through
        /// SetProperty.
        /// </summary>
        public String Username
        {
            get { return _user.UserName; }
            set { _user.UserName = value; }
        }

        public string FirstName
        {
            get { return _user.FirstName; }
            set { _user.FirstName = value; }
        }

        public string LastName
        {
            get { return _user.LastName; }
            set { _user.LastName = value; }
        }

        public string Email
        {
            get
            {
                if (_user.HasAttribute(UserAttributeEnum.Work_Email))
                {
                    return _user.AttributeValue(UserAttributeEnum.Work_Email);
                }
                else
                {
                    // Gives an empty string, not null, when no work email attribute exists.
                    return string.Empty;
                }
            }
            set
            {
                _user.AddOrReplaceAttributeValue(UserAttributeEnum.Work_Email, value);
            }
        }

        public string Phone
        {
            get
            {
                // Home wins when both exist: home 1 and work 2 give 1.
                if (_user.HasAttribute(UserAttributeEnum.Home_Phone))
                {
                    return _user.AttributeValue(UserAttributeEnum.Home_Phone);
                }
                else if (_user.HasAttribute(UserAttributeEnum.Work_Phone))
                {
                    return _user.AttributeValue(UserAttributeEnum.Work_Phone);
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                // Writes both attributes, so after a set the getter returns this value from the
                // home entry.
                _user.AddOrReplaceAttributeValue(UserAttributeEnum.Home_Phone, value);
                _user.AddOrReplaceAttributeValue(UserAttributeEnum.Work_Phone, value);
            }
        }

        public ResetUNPWViewModel(string username)
        {
            Title = "Reset UN or PW";
            // Goes through FoundUser, which starts as an empty user.
            FoundUser.UserName = username;
        }

        public async Task ExecuteRetrieveUserCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task ExecuteUpdateUserCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            ServiceReturnNoRet ret;
            try
            {
                ret = await UserService.UpdateUserAsync(FoundUser);
                // Success needs both no errors and an OK status; otherwise the returned errors are
                // formatted into ReturnMessage.
                if (ret.NoErrors && ret.StatusEquals(Constants.RetValEnum.OK))
                {
                    ReturnMessage = FoundUser.UserName + " updated succesfully!";
                }
                else
                {
                    ReturnMessage = BaseErrorException.GetExceptionErrors(ret.GetErrors());
                }
            }
            catch (Exception error)
            {
                // On an exception only ErrorMessage changes; ReturnMessage keeps its earlier text.
                ErrorMessage = BaseErrorException.GetExceptionError(error);
            }
            finally
            {
                // Runs on every path, so a failed update does not leave the view model stuck as
                // busy.
                IsBusy = false;
            }
        }
    }
}
