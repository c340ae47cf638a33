/*
 * Sends a conversation message for one signed-in user after checking that the device is connected
 * and a remote host answers. The constructor stores the user and gives its Id to a user service
 * that is created on first use. SendMessage then uses IsBusy to take one send at a time, probes
 * reachability, and passes the subject and answer to a training service built from the user's Id
 * on first use. Every failure path returns null, and only a thrown exception leaves text in
 * ErrorMessage.
 */
using System;
using System.Threading.Tasks;
using Common.Configuration;
using Common.Service;
using static Common.Service.Constants;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.Training;
using TrainingSystem.Domain.Services.User;
using Xamarin.Forms;

namespace MilaTor.ViewModels
{
    public class ContactSendMessageViewModel : BaseViewModel
    {
        private TrainingService _trainingService;
        private UserService _userService;
        private ITokenBuilder _tokenBuilder;
        private AuthUser _user;
        private TrainingCoordinator _trainingCoordinator;
        private string _errorMessage;

        public AuthUser User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public TrainingCoordinator TrainingCoordinator
        {
            get => _trainingCoordinator;
            set => SetProperty(ref _trainingCoordinator, value);
        }

        /// <summary>
        /// Builds the service from User.Id on first use and reuses it afterwards. While User.Id is
        /// null, nothing is built and null is returned, so a later access tries again. If no user
        /// reached the constructor, User is null and reading User.Id throws, which SendMessage's
        /// catch turns into an ErrorMessage.
        /// </summary>
        private TrainingService TrainingService
        {
            get
            {
                if (_trainingService == null && User.Id != null)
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
                if (_userService == null)
                {
                    _userService = new UserService();
                }
                return _userService;
            }
        }

        /// <summary>
        /// Resolved from the shared dependency-injection container on first access. GetService
        /// yields null when nothing is registered; the field then stays null and each later access
        /// asks the container again.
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
        /// A null user leaves User unset and creates no user service. Otherwise, reading
        /// UserService here creates that service and gives it the user's Id.
        /// </summary>
        public ContactSendMessageViewModel(AuthUser user)
        {
            if (user != null)
            {
                User = user;
                UserService.CurrentUserId = user.Id;
            }
        }

        /// <summary>
        /// Sends the message.
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="questionAnswer">The question answer.</param>
        /// <returns>
        /// Conversation - Return null on Error.
        /// </returns>
        public async Task<Conversation> SendMessage(
            string subject,
            ConversationQuestionAnswer questionAnswer)
        {
            // A call that arrives while another operation holds IsBusy gets null at once, with no
            // error message. Callers cannot tell it apart from a failed send.
            if (IsBusy)
            {
                return null;
            }

            try
            {
                // Marks busy before the awaited reachability probe, so a second call made while
                // the probe runs is turned away; every path below clears it again.
                IsBusy = true;
                // Nothing is sent when the device is offline or the host does not answer; that
                // case returns null and leaves ErrorMessage as it was.
                if (await IsServerReachableAndRunning())
                {
                    // Only the answer is checked for null; the subject is forwarded exactly as
                    // given.
                    if (questionAnswer != null)
                    {
                        var serRetConvo = await TrainingService.AddMessageToConversationAsync(subject, questionAnswer);

                        // A reply flagged with errors is dropped: the caller gets null, and the
                        // service's errors are not copied into ErrorMessage.
                        if (serRetConvo.NoErrors)
                        {
                            IsBusy = false;
                            return serRetConvo.Return;
                        }

                        IsBusy = false;
                        return null;
                    }

                    IsBusy = false;
                    return null;
                }

                IsBusy = false;
                return null;
            }
            catch (Exception e)
            {
                // Exceptions from the probe, the lazy service getters or the send all end here, so
                // ErrorMessage holds the message of whichever step failed first.
                ErrorMessage = e.Message;
                IsBusy = false;
                return null;
            }
        }

        /// <summary>
        /// Determines whether this instance is server reachable and running.
        /// </summary>
        /// <returns>
        ///   Boolean - true if reachable, false if not
        /// </returns>
        public async Task<bool> IsServerReachableAndRunning()
        {
            // Checks local connectivity first. When the plugin reports no connection, the remote
            // probe is skipped and false is returned at once.
            IConnectivity connectivity = CrossConnectivity.Current;
            if (connectivity.IsConnected == false)
            {
                return false;
            }

            // Returns the plugin's remote reachability answer for a fixed host, port and timeout;
            // a host that does not answer yields false.
            return await connectivity.IsRemoteReachable(
                "https://dev.identity.api.training.example",
                443,
                5000);
        }
    }
}
