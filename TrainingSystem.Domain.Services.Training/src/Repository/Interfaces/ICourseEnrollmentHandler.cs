using System.Collections.Generic;
using System.Threading.Tasks;

using TrainingSystem.Domain.Models;

namespace TrainingSystem.Domain.Services.Training.Repository.Interfaces
{

    /// <summary>
    /// Handles the central flow of things with course enrollments.
    /// </summary>
    public interface ICourseEnrollmentHandler
    {
        /// <summary>
        /// Starts the training on the enrollment. Assumes
        /// the enrollment is valid.
        /// </summary>
        /// <param name="enrollment">The enrollment.</param>
        /// <returns>The same enrollment as is passed in (the eventId gets set).</returns>
        Task<Enrollment> BeginTrainingOnEnrollmentAsync(Enrollment enrollment);

        /// <summary>
        /// Removes the training on the enrollment, by deleting.
        /// </summary>
        /// <param name="enrollment">The enrollment</param>
        /// <returns>A task to wait on.</returns>
        Task RemoveTrainingOnEnrollmentAsync(Enrollment enrollment);

        /// <summary>
        /// Provides a way to fetch all the registrations from the calendar service.
        /// </summary>
        /// <param name="enrollment">
        /// The enrollment from which to fetch the original id.
        /// </param>
        /// <returns>A list of enrollments matching the return from the eventId on the enrollment.</returns>
        Task<IEnumerable<Enrollment>> GetAllRegistrationsAsync(Enrollment enrollment);
    }
}
