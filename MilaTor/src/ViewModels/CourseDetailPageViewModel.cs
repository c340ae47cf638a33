/*
 * Loads course search results, course values and the current user's pending enrollments for a
 * course detail view, each through a training service built lazily from the user's Id. All three
 * fetch methods follow one shape. They return null at once while IsBusy is set, check cancellation
 * and claim the flag, await the service, and check cancellation again. They return the payload
 * only when the reply has no errors and a success status. Any other outcome, cancellation
 * included, sets Error and returns null, and every path after the busy guard clears IsBusy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Error.Exceptions;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.Training;

namespace MilaTor.ViewModels
{
    /// <summary>
    /// Controller for the CourseDetail partial.
    /// </summary>
    public class CourseDetailPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the Id used to build the training service; it stays null if the constructor got
        /// no user.
        /// </summary>
        private AuthUser user;

        private string error;
        private TrainingService trainingService;

        /// <summary>
        /// Gets or sets the authenticated user.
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
        /// Gets or sets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public string Error
        {
            get => error;
            set => SetProperty(ref error, value);
        }

        /// <summary>
        /// Built on first access from User.Id and reused afterwards. With no user set, the first
        /// access throws, and the calling method reports that through Error and returns null.
        /// </summary>
        private TrainingService TrainingService
        {
            get
            {
                if (trainingService == null)
                {
                    trainingService = new TrainingService(User.Id);
                }

                return trainingService;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CourseDetailPageViewModel"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        public CourseDetailPageViewModel(AuthUser user)
        {
            // A null user is ignored, leaving User null until something assigns it through the
            // property.
            if (user != null)
            {
                User = user;
            }
        }

        /// <summary>
        /// Gets the course.
        /// </summary>
        /// <param name="ct">The CancellationToken.</param>
        /// <param name="course">The Course.</param>
        /// <returns>
        /// IEnumerable of Course.
        /// </returns>
        public async Task<IEnumerable<Course>> GetCourse(CancellationToken ct, Course course)
        {
            // A request made while another one on this instance holds IsBusy gets null, without an
            // error message.
            if (IsBusy)
            {
                return null;
            }

            try
            {
                // A token that is already cancelled throws here, before any service call, and the
                // catch reports it like any other failure.
                ct.ThrowIfCancellationRequested();
                IsBusy = true;

                // Passes the course with the USERID find type; the service's collection is handed
                // back as is, unsorted.
                var result = await TrainingService.CourseSearchAsync(course, FindTypeEnum.USERID);

                // Cancellation during the await is noticed only after the service replies, and
                // that reply is then discarded.
                ct.ThrowIfCancellationRequested();
                if (result.NoErrors && result.StatusEquals(Common.Service.Constants.RetValEnum.SUCCESS))
                {
                    var courses = result.Return;
                    IsBusy = false;
                    return courses;
                }

                // Reached when the reply carries errors or a non-success status; the reply's
                // errors are turned into the Error text.
                Error = BaseErrorException.GetExceptionErrors(result.GetErrors());
                IsBusy = false;
                return null;
            }
            catch (Exception e)
            {
                Error = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return null;
            }
        }

        /// <summary>
        /// Gets the course value.
        /// </summary>
        /// <param name="ct">The CancellationToken.</param>
        /// <param name="id">The Id of the Course to get the values for.</param>
        /// <returns>
        /// IEnumerable of CourseValue.
        /// </returns>
        public async Task<IEnumerable<CourseValue>> GetCourseValue(CancellationToken ct, string id)
        {
            // A call made while GetCourse or GetEnrollmentsAsync holds IsBusy is also turned away,
            // because all three share the one flag.
            if (IsBusy)
            {
                return null;
            }

            try
            {
                ct.ThrowIfCancellationRequested();
                IsBusy = true;

                // Fetches the values for the course with the given Id; the payload is returned
                // without being stored on the view model.
                var result = await TrainingService.GetCourseValuesAsync(id);

                ct.ThrowIfCancellationRequested();
                if (result.NoErrors && result.StatusEquals(Common.Service.Constants.RetValEnum.SUCCESS))
                {
                    var courseValue = result.Return;
                    IsBusy = false;
                    return courseValue;
                }

                Error = BaseErrorException.GetExceptionErrors(result.GetErrors());
                IsBusy = false;
                return null;
            }
            catch (Exception e)
            {
                Error = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return null;
            }
        }

        /// <summary>
        /// Holds the last non-empty enrollment list fetched by GetEnrollmentsAsync. A failed or
        /// empty fetch leaves the previous list in place.
        /// </summary>
        private IEnumerable<Enrollment> Enrollments { get; set; }

        /// <summary>
        /// Gets the attendant enrollments asynchronous.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>IEnumerable of Enrollment.</returns>
        public async Task<IEnumerable<Enrollment>> GetEnrollmentsAsync(CancellationToken ct)
        {
            if (IsBusy)
            {
                return null;
            }

            try
            {
                ct.ThrowIfCancellationRequested();
                IsBusy = true;

                // Asks only for enrollments in the PENDING state.
                var result = await TrainingService.GetCurrentUsersEnrollmentsAsync(EnrollmentStateEnum.PENDING);

                ct.ThrowIfCancellationRequested();
                // An empty list counts as failure here: it skips the success branch, sets Error
                // from the reply's errors and returns null. Callers therefore cannot tell "no
                // pending enrollments" from an error. A null list makes Count throw, which ends in
                // the catch.
                if (result.NoErrors &&
                    result.StatusEquals(Common.Service.Constants.RetValEnum.SUCCESS) &&
                    result.Return.Count() > 0)
                {
                    Enrollments = result.Return;
                    IsBusy = false;
                    return Enrollments;
                }

                Error = BaseErrorException.GetExceptionErrors(result.GetErrors());
                IsBusy = false;
                return null;
            }
            catch (Exception e)
            {
                Error = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return null;
            }
        }
    }
}
