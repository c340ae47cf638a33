using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common.Error.Exceptions;
using MilaTor.Scripts;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.Training;
using TrainingSystem.Domain.Services.User;

namespace MilaTor.ViewModels
{
    /// <summary>
    /// Conreoller used for Course Card partials.
    /// </summary>
    /// <seealso cref="MilaTor.BaseViewModel" />
    public class CourseCardViewModel : BaseViewModel
    {
        private AuthUser user;

        private string previewImageUrl;
        private CourseData data;

        private IEnumerable<Course> _courses;
        private string errorMessage;
        private TrainingService training;
        private UserService userService;

        /// <summary>
        /// Gets the authenticated user.
        /// </summary>
        /// <value>
        /// The authenticated user.
        /// </value>
        public AuthUser User
        {
            get => user;
            set => SetProperty(ref user, value);
        }

        /// <summary>
        /// Gets or sets the Preview Image URL.
        /// </summary>
        /// <value>
        /// The Preview Image URL.
        /// </value>
        public string PreviewImageUrl
        {
            get => previewImageUrl;
            set => SetProperty(ref previewImageUrl, value);
        }

        /// <summary>
        /// Gets or sets the Data.
        /// </summary>
        /// <value>
        /// The Data.
        /// </value>
        public CourseData Data
        {
            get => data;
            set => SetProperty(ref data, value);
        }

        /// <summary>
        /// Gets or sets the Courses.
        /// </summary>
        /// <value>
        /// The Courses.
        /// </value>
        public IEnumerable<Course> Courses
        {
            get => _courses;
            set => SetProperty(ref _courses, value);
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }

        private TrainingService TrainingService
        {
            get
            {
                if (training == null)
                {
                    // The service is built with whatever User.Id is on first use, and it is never
                    // rebuilt if User changes later.
                    training = new TrainingService(User.Id);
                }

                return training;
            }
        }

        private UserService UserService
        {
            get
            {
                if (userService == null)
                {
                    userService = new UserService();
                }

                return userService;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CourseCardViewModel"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        public CourseCardViewModel(AuthUser user)
        {
            if (user != null)
            {
                User = user;
            }
            else
            {
                // With no user given, it loads the current user in the background and does not
                // wait for it. User stays null until that finishes, and any TrainingService use
                // before then throws.
                _ = Task.Run(async () =>
                {
                    var result = await UserService.GetCurrentUserAsync();
                    return User = (AuthUser)result;
                });
            }
        }

        /// <summary>
        /// Gets the course file.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <param name="retrievalContext">The retrieval context.</param>
        /// <returns>
        /// Task.
        /// </returns>
        public async Task GetCourseFile(CancellationToken ct, FileRetrievalContext retrievalContext)
        {
            try
            {
                // Cancellation is checked before the call and again after it, so a cancelled
                // request leaves no partial state behind.
                ct.ThrowIfCancellationRequested();
                IsBusy = true;

                var result = await TrainingService.GetFileAsync(retrievalContext);

                ct.ThrowIfCancellationRequested();
                if (result.NoErrors && result.StatusEquals(Common.Service.Constants.RetValEnum.SUCCESS))
                {
                    // Reads the stream's length and position, but nothing is stored or returned.
                    var length = result.Return.FileStream.Length;
                    var pos = result.Return.FileStream.Position;
                }
                IsBusy = false;
            }
            catch (Exception e)
            {
                ErrorMessage = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Gets all courses.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>IEnumerable of Courses.</returns>
        public async Task GetAllCourses(CancellationToken ct)
        {
            // Skips the call while busy and returns without setting Courses.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                var result = await TrainingService.GetAvailableCoursesAsync();

                ct.ThrowIfCancellationRequested();
                if (result.NoErrors && result.StatusEquals(Common.Service.Constants.RetValEnum.SUCCESS))
                {
                    Courses = result.Return;
                    return;
                }

                // An empty or failed result is reported as a cancellation. This exception is
                // caught below, and its message then overwrites this text.
                ErrorMessage = "No courses were found for this user.";
                throw new TaskCanceledException();
            }
            catch (Exception e)
            {
                ErrorMessage = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                // Every failure, cancellation included, reaches the caller as
                // TaskCanceledException, so callers must catch it. The cause is in ErrorMessage.
                throw new TaskCanceledException();
            }
            finally
            {
                // Runs on every path, including the early return on success, so IsBusy is always
                // cleared when this method exits.
                IsBusy = false;
            }
        }
    }
}
