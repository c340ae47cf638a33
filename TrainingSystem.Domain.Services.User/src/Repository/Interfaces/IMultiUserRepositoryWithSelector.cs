namespace TrainingSystem.Domain.Services.User.Repository.Interfaces
{
    /// <summary>
    /// Interface for a multi user repo that is going to use a selector to determine which user repository
    /// will be used to perform an action.
    /// </summary>
    public interface IMultiUserRepositoryWithSelector : IUserRepository
    {
        /// <summary>
        /// Sets the repository selector.
        /// </summary>
        void SetRepositorySelector(IUserRepositorySelector repoSelector);
    }
}
