using TrainingSystem.Domain.Models;

namespace TrainingSystem.Domain.Services.Training.Repository.Interfaces
{
    /// <summary>
    /// Repository selector, that provides a way to select the right training repository
    /// to use for a given user.
    /// </summary>
    public interface ITrainingRepositorySelector
    {
        /// <summary>
        /// Whether the repository to check can be used based on the user given.
        /// </summary>
        /// <param name="repositoryToCheck">The repository to check.</param>
        /// <param name="userToCheck">The user to check. Can be null if no user is to be checked in this regard.</param>
        /// <returns>Whether the repository can be used or not.</returns>
        bool UseRepository(ITrainingRepository repositoryToCheck, AuthUser userToCheck = null);
    }
}
