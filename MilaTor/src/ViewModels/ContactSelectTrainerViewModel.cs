/*
 * Provides a view model for choosing a trainer: it loads training coordinators, the current user's
 * expired enrollments and the available courses through a TrainingService built lazily from
 * User.Id. Each method returns null at once while IsBusy is set. Otherwise it awaits the service
 * and returns the payload only when the result has no errors and the status is Success, clearing
 * IsBusy on every path. ErrorMessage is filled from thrown exceptions and, for trainers and
 * courses, from the service's error list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.Training;
using TrainingSystem.Domain.Services.User;
using Common.Configuration;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using static Common.Service.Constants;
using Common.Error.Exceptions;
using Common.Service;
using System.Collections;

namespace MilaTor.ViewModels
{
    internal class ContactSelectTrainerViewModel : BaseViewModel
    {
        private TrainingService _trainingService;
        private UserService _userService;
        private ITokenBuilder _tokenBuilder;


        private AuthUser _user;
        private string _errorMessage;

        /// <summary>
        /// Cached after it is first created. While User.Id is null it returns null without caching,
        /// and User itself must be set before this is read.
        /// </summary>
        private TrainingService TrainingService => _trainingService
            ?? (User.Id != null ? (_trainingService = new TrainingService(User.Id)) : null);

        private UserService UserService => _userService
            ?? (_userService = new UserService()); 

        /// <summary>
        /// Resolved from the DI container on first use; a null from GetService is not cached, so it
        /// is looked up again.
        /// </summary>
        private ITokenBuilder TokenBuilder => _tokenBuilder
            ?? (_tokenBuilder = ConfigurationConstants.DI.GetService<ITokenBuilder>());

        public AuthUser User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        public string ErrorMessage { get => _errorMessage; set => SetProperty(ref _errorMessage, value); }

        /// <summary>
        /// A null user leaves User unset and skips creating the UserService, so later service calls
        /// end in the catch blocks.
        /// </summary>
        public ContactSelectTrainerViewModel(AuthUser user)
        {
            if (user != null)
            {
                User = user;
                UserService.CurrentUserId = user.Id;
            }
        }

        /// <summary>
        /// Follows the same flow as RetrieveTrainers in ContactHistoryViewModel: a busy check, one
        /// coordinator request, and on failure each error is logged to the console and joined into
        /// ErrorMessage.
        /// </summary>
        public async Task<IEnumerable<TrainingCoordinator>> RetrieveTrainers()
        {
            if (IsBusy)
            {
                return null;
            }

            try
            {
                var serviceReturn = await TrainingService.GetTrainingCoordinatorsAsync();

                //Check to see if the request was a success
                if (serviceReturn.NoErrors && serviceReturn.StatusEquals(RetValEnum.Success))
                {
                    IsBusy = false;
                    return serviceReturn.Return;
                }
                else
                {
                    foreach (var error in serviceReturn.GetErrors())
                    {
                        Console.WriteLine(error);
                    }

                    ErrorMessage = BaseErrorException.GetExceptionErrors(serviceReturn.GetErrors());

                    IsBusy = false;

                    return null;
                }
    
            }
            catch (Exception e)
            {
                ErrorMessage = BaseErrorException.GetExceptionError(e);

                IsBusy = false;

                return null;
            }
        }


        public async Task<IEnumerable<Enrollment>> GetEnrollmentsByUserAsync()
        {
            if (IsBusy)
            {
                return null;
            }

            try
            {
                // Requests only the current user's enrollments in the Expired state.
                var serviceReturn = await TrainingService.GetCurrentUsersEnrollmentsAsync(EnrollmentStateEnum.Expired);

                //Check to see if the request was a success
                if (serviceReturn.NoErrors && serviceReturn.StatusEquals(RetValEnum.Success))
                {
                    var payload = serviceReturn.Return;

                    IsBusy = false;

                    return payload;
                }
                else
                {
                    // Failures are logged with an ERROR: prefix, but ErrorMessage is left
                    // unchanged, so callers see only the null.
                    foreach (var error in serviceReturn.GetErrors())
                    {
                        Console.WriteLine(string.Format("ERROR: {0}", error));
                    }

                    IsBusy = false;

                    return null;
                }
                
            }
            catch (Exception e)
            {
                ErrorMessage = BaseErrorException.GetExceptionError(e);

                IsBusy = false;

                return null;
            }
        }

        /// <summary>
        /// Takes no subject argument and returns whatever GetAvailableCoursesAsync yields for the
        /// service built from this user's id.
        /// </summary>
        public async Task<IEnumerable<Course>> GetCoursesForSubject()
        {
            if (IsBusy)
            {
                return null;
            }

            try
            {
                var serviceReturn = await TrainingService.GetAvailableCoursesAsync();

                if (serviceReturn.NoErrors && serviceReturn.StatusEquals(RetValEnum.Success))
                {
                    var payload = serviceReturn.Return;

                    IsBusy = false;

                    return payload;
                }
                else
                {
                    foreach (var error in serviceReturn.GetErrors())
                    {
                        Console.WriteLine(error);
                    }
                    ErrorMessage = BaseErrorException.GetExceptionErrors(serviceReturn.GetErrors());
                    IsBusy = false;
                    return null;
                }

            }
            catch (Exception e)
            {
                // An exception becomes ErrorMessage text and is reported as a null result, the
                // same as a failed status.
                ErrorMessage = BaseErrorException.GetExceptionError(e);

                IsBusy = false;

                return null;
            }

        }

    }
}
