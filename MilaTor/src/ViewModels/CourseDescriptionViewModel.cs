using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common.Error.Exceptions;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.Training;

namespace MilaTor.ViewModels
{
    /// <summary>
    /// Controller for the CourseDescription partial.
    /// </summary>
    public class CourseDescriptionViewModel : BaseViewModel
    {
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

        private TrainingService TrainingService
        {
            get
            {
                if (trainingService == null)
                {
                    // Built on first use with User.Id; it throws when the constructor got a null
                    // user.
                    trainingService = new TrainingService(User.Id);
                }

                return trainingService;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CourseDescriptionViewModel"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        public CourseDescriptionViewModel(AuthUser user)
        {
            if (user != null)
            {
                User = user;
            }
        }

        /// <summary>
        /// Gets the course value.
        /// </summary>
        /// <param name="ct">The CancellationToken.</param>
        /// <param name="id">The Id of the Course to search.</param>
        /// <returns>
        /// IEnumerable of CourseValue. null on Error.
        /// </returns>
        public async Task<IEnumerable<CourseValue>> GetCourseValue(CancellationToken ct, string id)
        {
            // Returns null while busy. Callers cannot tell this from a failed request unless they
            // check Error.
            if (IsBusy)
            {
                return null;
            }

            try
            {
                // Checked before IsBusy is set, so cancelling early leaves the flag false.
                ct.ThrowIfCancellationRequested();
                IsBusy = true;

                var result = await TrainingService.GetCourseValuesAsync(id);

                ct.ThrowIfCancellationRequested();
                // Needs both NoErrors and a SUCCESS status; any other result sets Error from the
                // service errors.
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
                // The catch also handles OperationCanceledException from the token checks and
                // clears IsBusy on that path.
                Error = BaseErrorException.GetExceptionError(e);
                IsBusy = false;
                return null;
            }
        }
    }
}
