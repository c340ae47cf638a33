using System.Net.Http;
using TorsaNor.ScormContentPlayer.api.model;

namespace TrainingSystem.Domain.Client.Train
{
    /// <summary>
    /// The SCORM engine client that records an enrollment's results. It hands back the raw response, so
    /// that a retry policy can look at the status code.
    /// </summary>
    public interface ITrainingScormCSClient
    {
        System.Threading.Tasks.Task<HttpResponseMessage> RecordResultsInScormAsync(string enrollmentId, string siteId, ActivityResultSchema scormData);
    }
}
