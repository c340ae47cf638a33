using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TorsaNor.ScormContentPlayer.api.model;

namespace TrainingSystem.Domain.Client.Train
{
    /// <summary>
    /// The SCORM engine client. It carries no token (the engine takes no credentials from this
    /// client) and returns the response whatever its status code.
    /// </summary>
    public partial class TrainingScormClient : BaseClient, ITrainingScormCSClient
    {
        public TrainingScormClient(string baseUrl)
        {
            BaseUrl = baseUrl;
        }

        /// <summary>
        /// POST {BaseUrl}/RecordResults/{enrollmentId}?siteId= with the results as the JSON body.
        /// </summary>
        public async Task<HttpResponseMessage> RecordResultsInScormAsync(string enrollmentId, string siteId, ActivityResultSchema scormData)
        {
            var client_ = await CreateHttpClientAsync(CancellationToken.None).ConfigureAwait(false);
            return await SendRequestAsync(client_, HttpMethod.Post, BaseUrl.TrimEnd('/') + "/RecordResults/" + ConvertToString(enrollmentId) + "?siteId=" + ConvertToString(siteId), scormData, CancellationToken.None).ConfigureAwait(false);
        }
    }
}
