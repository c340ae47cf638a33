namespace TrainingSystem.Domain.Services.User.Repository.Interfaces
{
    /// <summary>
    /// Interface for a user repository selector.
    /// </summary>
    public interface IUserRepositorySelector
    {
        /// <summary>
        /// Determines if the current user repository is to be used.
        /// </summary>
        bool UseRepository(IUserRepository userRepositoryToCheck, string userIdToCheck = null);
    }
}
