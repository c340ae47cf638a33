using Common.Configuration;
using Common.Error;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace TrainingSystem.Domain.Client
{
    /// <summary>
    /// Base for service clients that need the shared HttpClient from the dependency injection
    /// container.
    /// </summary>
    public class BaseClient
    {
        #region Protected Methods

        /// <summary>
        ///     Obtains the <seealso cref="HttpClient"/> registered in the dependency injection container.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected Task<HttpClient> CreateHttpClientAsync(CancellationToken cancellationToken)
        {
            // Resolves from the static container, so the container must be built before any
            // derived client calls this.
            var ret = ConfigurationConstants.DI.GetService<HttpClient>();

            // A missing registration fails here with a hint about DI, rather than later as a null
            // reference.
            Validation.Ck(v =>
            {
                v.NullFatal("The http client could not be constructed. Do you have it setup in DI?", ret);
            });

            return Task.FromResult(ret);
        }

        #endregion Protected Methods
    }
}
