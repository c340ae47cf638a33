namespace TrainingSystem.Domain.Services.Training.Repository.Interfaces
{
    /// <summary>
    /// Interface for a multi training repository with selector allow for a case when there are more than 1 training repository
    /// to select from at runtime.
    /// </summary>
    public interface IMultiTrainingRepositoryWithSelector : ITrainingRepository
    {
        /// <summary>
        /// Sets the training repository selector to use.
        /// </summary>
        /// <param name="repoSelector">The training repository selector to use. Must not be null.</param>
        void SetRepositorySelector(ITrainingRepositorySelector repoSelector);
    }
}
