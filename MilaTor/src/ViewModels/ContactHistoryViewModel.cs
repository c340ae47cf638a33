/*
 * Provides a view model that loads a user's conversation list, single conversations and training
 * coordinators, and deletes conversations, through a TrainingService built lazily from the current
 * user's id. It also adds an extension that starts a task without blocking and hands any exception
 * to a callback. Each public async method checks the shared IsBusy flag first and returns null or
 * false at once if it is set. Otherwise it calls the service and accepts the result only when
 * there are no errors and the status is Success. Failures come back as null or false; ErrorMessage
 * is set from exceptions and, in three of the five methods, from the service's error list.
 */
using System;
using System.Collections.Generic;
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
using System.Collections;

namespace MilaTor.ViewModels
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a caller start a task without awaiting it: because the method is async void, the
        /// caller regains control at the first await, and any exception from the task goes to
        /// errorCallBack instead of escaping. With a null callback the exception is caught and
        /// dropped.
        /// </summary>
        public static async void Await(this Task task, Action<Exception> errorCallBack)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                errorCallBack?.Invoke(e);
            }
        }
    }
    internal class ContactHistoryViewModel : BaseViewModel
    {
        private TrainingService _trainingService;
        private UserService _userService;
        private ITokenBuilder _tokenBuilder;

        private AuthUser _user;
        private string _errorMessage;
        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            // Raises the change notification on every set, even when the value is unchanged,
            // because it does not go through SetProperty.
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }
        /// <summary>
        /// Created from User.Id on first use and then reused. While the id is null it yields null
        /// without caching, so a later access tries again. User must be set before this is read,
        /// because reading User.Id needs it.
        /// </summary>
        private TrainingService TrainingService => _trainingService
            ?? (User.Id != null ? (_trainingService = new TrainingService(User.Id)) : null);

        private UserService UserService => _userService
            ?? (_userService = new UserService());

        /// <summary>
        /// Resolved from the configured service provider on first access. GetService returns null
        /// when ITokenBuilder is not registered, and a null result is looked up again on the next
        /// access.
        /// </summary>
        private ITokenBuilder TokenBuilder => _tokenBuilder
            ?? (_tokenBuilder = ConfigurationConstants.DI.GetService<ITokenBuilder>());

        public AuthUser User {
            get => _user;
            set => SetProperty(ref _user, value);
        }
        public string ErrorMessage { get => _errorMessage; set => SetProperty(ref _errorMessage, value); }

        /// <summary>
        /// With a null user, User stays unset and UserService is not created, so the service-backed
        /// methods end in their catch blocks instead of returning data.
        /// </summary>
        public ContactHistoryViewModel(AuthUser user)
        {
            if (user != null)
            {
                User = user;
                // Reading UserService here creates the shared instance before the user's id is
                // assigned to it.
                UserService.CurrentUserId = user.Id;
            }
        }

        public async Task<IEnumerable<TrainingCoordinator>> GetCoordinators()
        {
            // Returns null without calling the service while IsBusy is set, so a null result can
            // mean busy, failed or threw. This method never sets IsBusy itself, it only clears it.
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
                    var payload = serviceReturn.Return;

                    IsBusy = false;

                    return payload;
                }

                // A non-success result returns null without logging or setting ErrorMessage,
                // unlike RetrieveTrainers, which makes the same request.
                IsBusy = false;

                return null;
            }
            catch (Exception e)
            {
                IsBusy = false;

                ErrorMessage = BaseErrorException.GetExceptionError(e);

                return null;
            }
        }

        public async Task<IEnumerable<Conversation>> RetrieveContactHistory()
        {
            if (IsBusy)
            {
                return null;
            }

            try
            {
                var serviceReturn = await TrainingService.GetUserConversations();

                //Check to see if the request was a success
                if (serviceReturn.NoErrors && serviceReturn.StatusEquals(RetValEnum.Success))
                {
                    IsBusy = false;

                    return serviceReturn.Return;
                }
                else
                {
                    // Each error is written to the console and then all of them are combined into
                    // ErrorMessage, so GetErrors is read twice.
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
                IsBusy = false;

                ErrorMessage = BaseErrorException.GetExceptionError(e);

                return null;
            }
        }

        /// <summary>
        /// Fetches one conversation by id, with the same busy check, success test and error
        /// handling as RetrieveContactHistory.
        /// </summary>
        public async Task<Conversation> RetrieveFullConversation(string conversationId)
        {
            if (IsBusy)
            {
                return null;
            }

            try
            {
                var serviceReturn = await TrainingService.GetConversationAsync(conversationId);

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
                IsBusy = false;

                ErrorMessage = BaseErrorException.GetExceptionError(e);

                return null;
            }
        }

        public async Task<bool> DeleteMessage(string id)
        {
            if (IsBusy)
            {
                return false;
            }
            try
            {
                // This is the only method here that sets IsBusy, so while the delete is pending
                // the other methods of this view model return early.
                IsBusy = true;

                var serviceReturn = await TrainingService.DeleteConversationAsync(id);

                if (serviceReturn.NoErrors && serviceReturn.StatusEquals(RetValEnum.Success))
                {
                    IsBusy = false;

                    return true;
                }

                // A failed delete returns false and leaves ErrorMessage untouched; only an
                // exception sets it.
                IsBusy = false;

                return false;
            }
            catch (Exception e)
            {
                ErrorMessage = BaseErrorException.GetExceptionError(e);

                IsBusy = false;

                return false;
            }
        }

        /// <summary>
        /// Makes the same request as GetCoordinators, but a failed result also logs each error and
        /// fills ErrorMessage.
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
    }
}
