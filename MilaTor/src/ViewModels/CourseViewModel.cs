/*
 * Loads courses, course values and completed enrollments for the signed-in user, and copies new or
 * changed data into the app's local database. Each fetch method returns null without calling the
 * service while IsBusy or IsPaused is set, or when no user was given. Otherwise it claims IsBusy
 * around the service call and returns null with the reason in Error when the reply fails or an
 * exception is caught. After a successful reply, GetAllCourseValues and GetEnrollmentsAsync
 * compare the result with what App.Database holds and save what is missing or, for enrollments,
 * changed. The training service is built lazily from the user's Id and shared by all methods.
 */
using System;
using MilaTor.Models;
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
    /// Controller for the Course page (Master-Detail).
    /// </summary>
    /// <seealso cref="MilaTor.BaseViewModel" />
    public class CourseViewModel : BaseViewModel
    {
        private CancellationTokenSource _tokenSource;
        private AuthUser user;
        private string error;
        private TrainingService training;
        /// <summary>
        /// Local enrollment records for this user, refreshed by GetEnrollmentsAsync before it
        /// compares server enrollments against them.
        /// </summary>
        private List<LocalEnrollment> _localEnrollments;
        private IEnumerable<Course> _courses;
        /// <summary>
        /// Local course values read in GetAllCourseValues; they are used only to collect the course
        /// Ids already saved.
        /// </summary>
        private List<LocalCourseValue> _localCourseValues;
        private IEnumerable<CourseValue> _courseValues;
        private CourseValue _courseValue;
        private string _errorMessage;
        private string _result;
        /// <summary>
        /// Backs IsPaused; while it is true, each fetch method returns null without calling the
        /// service.
        /// </summary>
        private bool _paused;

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
        /// Created on first access from User.Id and reused. Each method checks the user field
        /// first, so with no user this getter is never reached.
        /// </summary>
        private TrainingService Training
        {
            get
            {
                if (training == null)
                {
                    training = new TrainingService(User.Id);
                }

                return training;
            }
        }

        /// <summary>
        /// Gets or sets the Local Enrollments.
        /// </summary>
        /// <value>
        /// The Local Enrollments.
        /// </value>
        public List<LocalEnrollment> LocalEnrollments
        {
            get => _localEnrollments;
            set => SetProperty(ref _localEnrollments, value);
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
        /// Gets or sets the Local Course Values.
        /// </summary>
        /// <value>
        /// The Local Course Values.
        /// </value>
        public List<LocalCourseValue> LocalCourseValues
        {
            get => _localCourseValues;
            set => SetProperty(ref _localCourseValues, value);
        }

        /// <summary>
        /// Gets or sets the Course Values.
        /// </summary>
        /// <value>
        /// The Course Values.
        /// </value>
        public IEnumerable<CourseValue> CourseValues
        {
            get => _courseValues;
            set => SetProperty(ref _courseValues, value);
        }

        /// <summary>
        /// Gets or sets the Course value.
        /// </summary>
        /// <value>
        /// The Course value.
        /// </value>
        public CourseValue CourseValue
        {
            get => _courseValue;
            set => SetProperty(ref _courseValue, value);
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }
        public string Result
        {
            get => _result;
            set => SetProperty(ref _result, value);
        }
        /// <summary>
        /// Checked together with IsBusy at the top of each fetch method. Setting it stops new
        /// requests but does not stop one already awaiting the service.
        /// </summary>
        public bool IsPaused
        {
            get => _paused;
            set => SetProperty(ref _paused, value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CourseViewModel"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        public CourseViewModel(AuthUser user)
        {
            // A null user leaves User unset, and every fetch method then returns null without
            // setting Error.
            if (user != null)
            {
                User = user;
            }

        }

        /// <summary>
        /// Gets all courses.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>IEnumerable of Courses.</returns>
        public async Task<IEnumerable<Course>> GetAllCourses(CancellationToken ct)
        {
            // Returns null while another request holds IsBusy or IsPaused is set; Error is not
            // touched.
            if (IsBusy || IsPaused)
            {
                return null;
            }

            try
            {
                // Checked before IsBusy is set, so a missing user returns null without marking the
                // view model busy.
                if (user == null)
                {
                    return null;
                }
                ct.ThrowIfCancellationRequested();
                IsBusy = true;

                // Asks the service for all courses available to the user Id it was built with.
                var result = await Training.GetAvailableCoursesAsync();

                ct.ThrowIfCancellationRequested();
                // Success needs three things: no errors, a success status and at least one course.
                if (result.NoErrors &&
                    result.StatusEquals(Common.Service.Constants.RetValEnum.SUCCESS) && result.Return.Count() > 0)
                {
                    Courses = result.Return;
                    IsBusy = false;


                    // Courses is assigned twice through SetProperty, first unsorted and then
                    // ordered by Name. The ordered sequence is a deferred LINQ query, so it is
                    // sorted again each time it is enumerated.
                    Courses = Courses.OrderBy(c => c.Name);

                    return Courses;
                }
                else if (result.Return.Count() < 1)
                {
                    // Reached for an empty list whether or not the reply reported errors, so this
                    // message replaces any service errors. A null list makes Count throw, and the
                    // catch reports it.
                    Error = $"There are no courses assigned to {User.FirstName} {User.LastName}. If you believe this is an error please contact your trainer / administrator.";
                    IsBusy = false;
                    return null;
                }

                // Reached only when the reply failed or lacked a success status but still carried
                // at least one course.
                Error = BaseErrorException.GetExceptionErrors(result.GetErrors());
                IsBusy = false;
                return null;
            }
            catch (Exception e)
            {
                // Cancellation from either token check also ends here, so a cancelled call is
                // reported as an error message and not rethrown.
                Error = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return null;
            }
        }

        /// <summary>
        /// Gets the course.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <param name="course">The course.</param>
        /// <returns>IEnumerable of Courses.</returns>
        public async Task<IEnumerable<Course>> GetCourse(CancellationToken ct, Course course)
        {
            if (IsBusy || IsPaused)
            {
                return null;
            }

            try
            {
                if (user == null)
                {
                    return null;
                }

                ct.ThrowIfCancellationRequested();
                IsBusy = true;

                // Searches with the given course and the USERID find type, returning the reply's
                // collection unchanged.
                var result = await Training.CourseSearchAsync(course, FindTypeEnum.USERID);

                ct.ThrowIfCancellationRequested();
                // Unlike GetAllCourses, an empty result counts as success here and is returned as
                // an empty collection.
                if (result.NoErrors && result.StatusEquals(Common.Service.Constants.RetValEnum.SUCCESS))
                {
                    var courses = result.Return;
                    IsBusy = false;
                    return courses;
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
        /// Gets all course values.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <param name="id">The Id of the Course.</param>
        /// <returns>CourseValues - IEnumerable of Course Values, null on Error.</returns>
        public async Task<IEnumerable<CourseValue>> GetAllCourseValues(CancellationToken ct, string id)
        {
            if (IsBusy || IsPaused)
            {
                return null;
            }
            try
            {
                // IsBusy is claimed before the user check in this method, so the no-user path must
                // clear it itself.
                IsBusy = true;

                if (user == null)
                {
                    IsBusy = false;
                    return null;
                }

                var result = await Training.GetCourseValuesAsync(id);

                if (result.NoErrors && result.StatusEquals(Common.Service.Constants.RetValEnum.SUCCESS))
                {
                    CourseValues = result.Return;
                    // IsBusy is cleared before the database work below, so the busy guard covers
                    // only the service call; a new request may start while values are still being
                    // saved.
                    IsBusy = false;

                    // Reads every locally saved course value, whatever course it belongs to, to
                    // build the list of course Ids already stored.
                    LocalCourseValues = await App.Database.GetLocalCourseValuesAsync();

                    // Holds the CourseId of each stored record; duplicates do no harm because the
                    // list is only searched with Contains.
                    var localCorseIds = new List<string>();
                    foreach (var item in LocalCourseValues)
                    {
                        localCorseIds.Add(item.CourseId);
                    }
                    // Takes the course Id from the first value only; an empty result has none, and
                    // nothing is saved for it.
                    var courseId = CourseValues.FirstOrDefault()?.CourseId;
                    // Saves only when the course Id is new locally. For example, with stored
                    // values for courses A and B, a reply for course C is saved. A later reply for
                    // A is not saved again, even if its values changed.
                    if (courseId != null && localCorseIds != null && !localCorseIds.Contains(courseId))
                    {
                        // The whole CourseValues sequence goes into a single LocalCourseValue
                        // record.
                        await App.Database.SaveCourseValueAsync(new LocalCourseValue(CourseValues));
                    }
                    return CourseValues;
                }

                Error = BaseErrorException.GetExceptionErrors(result.GetErrors());
                IsBusy = false;
                return null;
            }
            catch (Exception e)
            {
                // Exceptions from the database calls end here as well, so a failed save returns
                // null even though the server reply succeeded and CourseValues was already set.
                Error = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return null;
            }
        }

        /// <summary>
        /// Last non-empty list of completed enrollments from the server, replaced on each
        /// successful fetch.
        /// </summary>
        private IEnumerable<Enrollment> Enrollments { get; set; }

        /// <summary>
        /// Gets the attendant enrollments asynchronous.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>IEnumerable of Enrollment.</returns>
        public async Task<IEnumerable<Enrollment>> GetEnrollmentsAsync(CancellationToken ct)
        {
            if (IsBusy || IsPaused)
            {
                return null;
            }
            try
            {
                if (user == null)
                {
                    return null;
                }

                ct.ThrowIfCancellationRequested();
                IsBusy = true;

                // Asks only for COMPLETED enrollments, unlike CourseDetailPageViewModel, which
                // asks for PENDING ones.
                var result = await Training.GetCurrentUsersEnrollmentsAsync(EnrollmentStateEnum.COMPLETED);

                ct.ThrowIfCancellationRequested();
                // An empty list is treated as failure: Error is set from the reply's errors and
                // null is returned.
                if (result.NoErrors &&
                    result.StatusEquals(Common.Service.Constants.RetValEnum.SUCCESS) &&
                    result.Return.Count() > 0)
                {
                    Enrollments = result.Return;
                    // As with course values, IsBusy is released before the local database sync
                    // below.
                    IsBusy = false;


                    // Loads only this user's stored enrollments, so the comparison below is made
                    // per user.
                    LocalEnrollments = await App.Database.GetEnrollmentsForStudentAsync(User.Id);
                    // Keys local records by their server enrollment Id. A duplicate EnrollmentId
                    // in the database makes Add throw, which ends in the catch with null returned
                    // and nothing saved.
                    var enrollmentsById = new Dictionary<string, LocalEnrollment>();

                    foreach (var localEnrollment in LocalEnrollments)
                    {
                        enrollmentsById.Add(localEnrollment.EnrollmentId, localEnrollment);
                    }

                    foreach (var item in Enrollments)
                    {
                        if (enrollmentsById != null)
                        {
                            // Each server enrollment falls into one of three cases. An unknown Id
                            // is saved as a new local record. A known Id whose TotalCourseTime
                            // differs is rebuilt from the server data. A known Id with an equal
                            // TotalCourseTime is left alone. For example, local 30 against server
                            // 45 is rewritten, while 45 against 45 is skipped.
                            if (!enrollmentsById.ContainsKey(item.Id))
                            {
                                await App.Database.SaveEnrollmentAsync(new LocalEnrollment(item));
                            }
                            else if (item.TotalCourseTime != enrollmentsById[item.Id].TotalCourseTime)
                            {
                                var enrollment = new LocalEnrollment(item);
                                // Copies the stored record's local Id onto the rebuilt record, so
                                // the saved record carries the same local Id as the existing one.
                                enrollment.Id = enrollmentsById[item.Id].Id;
                                await App.Database.SaveEnrollmentAsync(enrollment);
                            }
                        }
                    }
                    // Returns the server list, not the local records.
                    return Enrollments;
                }

                Error = BaseErrorException.GetExceptionErrors(result.GetErrors());
                IsBusy = false;
                return null;
            }
            catch (Exception e)
            {
                // Also reached on cancellation, a failed database call or a null reply list; each
                // case returns null with the reason in Error.
                Error = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return null;
            }
        }
    }
}
