/*
 * Loads guide information for a user. GetUserGuides asks a TrainingService, created lazily from
 * User.Id, for the guide collection and returns it. It returns null instead when the service
 * reports errors, when IsBusy is set, or when an exception occurs, which it turns into
 * ErrorMessage. User must be set before the first call: with the parameterless constructor it
 * stays null, reading User.Id throws, and the call ends in the catch.
 */
using MilaTor.Scripts;
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.User;
using TrainingSystem.Domain.Services.Training;
using Common.Service;
using Common.Configuration;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Common.Notification;
using static Common.Service.Constants;
using Common.Error.Exceptions;

namespace MilaTor.ViewModels
{
    public class UserGuidesViewModel : BaseViewModel
    {
        private AuthUser _user;

        private TrainingService _trainingService;

        private UserService _userService;

        private string _errorMessage;

        public AuthUser User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                SetProperty(ref _errorMessage, value);
            }
        }

        private TrainingService TrainingService
        {
            get
            {
                // Built once from the User.Id seen at first access; a later change of User does
                // not rebuild it.
                if (_trainingService == null)
                {
                    _trainingService = new TrainingService(User.Id);
                }

                return _trainingService;
            }
        }

        private UserService UserService
        {
            get
            {
                // Likewise tied to the User.Id seen at first access.
                if (_userService == null)
                {
                    _userService = new UserService(User.Id);
                }

                return _userService;
            }
        }

        public UserGuidesViewModel()
        {

        }

        public UserGuidesViewModel(AuthUser user)
        {
            // A null user leaves User null.
            if (user != null)
            {
                User = user;
            }
        }

        public async Task<GuideInfoCollectionReource> GetUserGuides()
        {
            // Returns null at once while another operation holds IsBusy.
            if (IsBusy)
                return null;

            try
            {
                ServiceReturn<GuideInfoCollectionReource> ret = await TrainingService.GetGuideInfoAsync();
                // Both result paths clear IsBusy before returning the collection or null.
                if (ret.NoErrors)
                {
                    GuideInfoCollectionReource guides = ret.Return;
                    IsBusy = false;
                    return guides;
                }
                else
                {
                    IsBusy = false;
                    return null;
                }
            }
            catch (Exception error)
            {
                // The exception text goes to ErrorMessage, and the caller only sees null.
                ErrorMessage = BaseErrorException.GetExceptionError(error);
                return null;
            }
        }

        public async Task CheckGuideVersions()
        {
            if (IsBusy)
                return;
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
