using Common.Configuration;
using Common.Error;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;

namespace TrainingSystem.Domain.Client
{
    /// <summary>
    /// Base for service clients that need the shared HttpClient from the dependency injection
    /// container.
    /// </summary>
    public class BaseClient
    {
        /// <summary>
        /// The service's address; the request paths are appended to it.
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// The token builder registered in DI (a singleton).
        /// </summary>
        public ITokenBuilder TokenBuilder => ConfigurationConstants.DI.GetService<ITokenBuilder>();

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

        /// <summary>
        ///     Sends one request: the body (if any) as JSON, JSON accepted.
        /// </summary>
        protected Task<HttpResponseMessage> SendRequestAsync(HttpClient client, HttpMethod method, string url, object body, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(method, new Uri(url, UriKind.RelativeOrAbsolute));
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

            return client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);
        }

        /// <summary>
        ///     Sends one request to BaseUrl + path after setToken has put the bearer token on the HttpClient
        ///     from DI, and reads the JSON answer as below.
        /// </summary>
        protected async Task<TResult> SendAsync<TResult>(Func<HttpClient, Task<string>> setToken, HttpMethod method, string path, object body, int expectedStatus, CancellationToken cancellationToken)
        {
            var client_ = await CreateHttpClientAsync(cancellationToken).ConfigureAwait(false);
            await setToken(client_).ConfigureAwait(false);
            return await SendAsync<TResult>(client_, method, BaseUrl.TrimEnd('/') + path, body, expectedStatus, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends one request and reads the JSON answer. The declared status code and 204 (no content,
        ///     giving the default) are accepted; any other status code throws <seealso cref="ApiException"/>.
        /// </summary>
        protected async Task<TResult> SendAsync<TResult>(HttpClient client, HttpMethod method, string url, object body, int expectedStatus, CancellationToken cancellationToken)
        {
            using (var response = await SendRequestAsync(client, method, url, body, cancellationToken).ConfigureAwait(false))
            {
                var status = (int)response.StatusCode;
                var responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (status != expectedStatus && status != 204)
                {
                    throw new ApiException("The HTTP status code of the response was not expected (" + status + ").", status, responseText, null);
                }

                try
                {
                    return string.IsNullOrEmpty(responseText) ? default(TResult) : JsonConvert.DeserializeObject<TResult>(responseText);
                }
                catch (JsonException exception)
                {
                    throw new ApiException("Could not deserialize the response body string as " + typeof(TResult).FullName + ".", status, responseText, exception);
                }
            }
        }

        /// <summary>
        ///     A path or query value as text: enum members by their EnumMember value (else their name),
        ///     everything else in the invariant culture; escaped for the URL.
        /// </summary>
        protected string ConvertToString(object value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is Enum)
            {
                var attribute = value.GetType().GetField(text)?.GetCustomAttribute<EnumMemberAttribute>();
                text = attribute?.Value ?? text;
            }
            return Uri.EscapeDataString(text ?? "");
        }

        #endregion Protected Methods
    }
}
