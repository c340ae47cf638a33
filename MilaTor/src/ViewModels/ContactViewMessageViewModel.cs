using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Common.Error.Exceptions;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.Training;

namespace MilaTor.ViewModels
{
    /// <summary>
    /// Used from sending messages or replying to existing coversations.
    /// </summary>
    public class ContactViewMessageViewModel : BaseViewModel
    {
        /// <summary>
        /// The authenticated user
        /// </summary>
        private AuthUser _user;

        private string _errorMessage;

        private TrainingService _trainingService;

        /// <summary>
        /// Gets the authenticated user for this view.
        /// </summary>
        /// <value>
        /// The authenticated user for this view.
        /// </value>
        private AuthUser User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }
        private string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        /// <summary>
        /// Gets the Training Service.
        /// </summary>
        /// <value>
        /// The Training Service.
        /// </value>
        private TrainingService TrainingService
        {
            get
            {
                // The service is created only once User has an Id; until then the getter returns
                // null and callers fail when they use it.
                if (_trainingService == null && User.Id != null)
                {
                    _trainingService = new TrainingService(User.Id);
                }

                return _trainingService;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactViewMessageViewModel"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        public ContactViewMessageViewModel(AuthUser user)
        {
            // A null user leaves User unset, and every service call made later then fails inside
            // its own try block.
            if (user != null)
            {
                User = user;
            }
        }

        /// <summary>
        /// Gets the conversation by identifier.
        /// </summary>
        /// <param name="id">The conversation Id.</param>
        /// <returns>
        /// Conversation - conversation with the passed in Id.
        /// </returns>
        public async Task<Conversation> GetConversationById(string id)
        {
            // Returns null without calling the service while another load holds IsBusy. This
            // method never sets IsBusy to true itself.
            if (IsBusy)
            {
                return null;
            }

            try
            {
                // Uses the lazily built service, so User must be set with an Id; when the
                // constructor got null, User is null and reading User.Id throws, which the catch
                // below turns into an error message.
                var result = await TrainingService.GetConversationAsync(id);

                // Both checks must pass: no reported errors and a SUCCESS status. Any other
                // outcome falls through and records the service errors.
                if (result.NoErrors && result.StatusEquals(Common.Service.Constants.RetValEnum.SUCCESS))
                {
                    return result.Return;
                }

                ErrorMessage = BaseErrorException.GetExceptionErrors(result.GetErrors());
                IsBusy = false;
                return null;
            }
            catch (Exception e)
            {
                ErrorMessage = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return null;
            }
        }

        /// <summary>
        /// Gets all courses to be used in the Subject dropdown.
        /// </summary>
        /// <returns>IEnumerable of Courses.</returns>
        public async Task<IEnumerable<Course>> GetAllCoursesForSubject()
        {
            // Same busy guard as GetConversationById: null means the call was skipped, not that
            // there are no courses.
            if (IsBusy)
            {
                return null;
            }

            try
            {
                var result = await TrainingService.GetAvailableCoursesAsync();

                if (result.NoErrors && result.StatusEquals(Common.Service.Constants.RetValEnum.SUCCESS))
                {
                    var courses = result.Return;

                    // Clears the flag even on success, so that another view sharing the flag is
                    // not left blocked.
                    IsBusy = false;

                    return courses;
                }

                ErrorMessage = BaseErrorException.GetExceptionErrors(result.GetErrors());
                IsBusy = false;
                return null;
            }
            catch (Exception e)
            {
                // Exceptions never escape this method; callers only see null, and the reason is in
                // ErrorMessage.
                ErrorMessage = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return null;
            }
        }
    }
}
