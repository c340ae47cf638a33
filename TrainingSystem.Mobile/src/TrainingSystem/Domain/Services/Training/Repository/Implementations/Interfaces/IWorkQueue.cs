/*
 * Queue contract: work items go in through PushWork and are run by ProcessWork with a cancellation
 * token.
 */
using System.Threading;

namespace TrainingSystem.Domain.Services.Training.Repository.Implementations.Interfaces
{
    public interface IWorkQueue
    {
        void PushWork(IWorkItem work);

        void ProcessWork(CancellationToken cancellationToken);
    }
}
