//----------------------
// Written by hand in the shape of the NSwag v13.2.5.0 clients (clientBaseClass BaseClient,
// useHttpClientCreationMethod, exceptionClass ApiException): the repository has no OpenAPI document
// to generate from. Routes are {BaseUrl}/{Action}, values in the query.
//----------------------

using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TrainingSystem.Domain.Models;

namespace TrainingSystem.Domain.Client.AccountRecovery
{
    /// <summary>
    /// The account recovery client. Each request carries the client credentials token.
    /// </summary>
    public partial class AccountRecoveryServerClient : BaseClient, IAccountRecoveryServerClient
    {
        public AccountRecoveryServerClient(string baseUrl)
        {
            BaseUrl = baseUrl;
        }

        private Task<TResult> SendAsync<TResult>(HttpMethod method, string path, object body, int expectedStatus, CancellationToken cancellationToken)
            => SendAsync<TResult>(TokenBuilder.UpdateAndSetClientTokenAsync, method, path, body, expectedStatus, cancellationToken);

        public Task<AuthUserRedactedIdentity> FindRedactedUserAsync(string searchInfo) => FindRedactedUserAsync(searchInfo, CancellationToken.None);

        public Task<AuthUserRedactedIdentity> FindRedactedUserAsync(string searchInfo, CancellationToken cancellationToken)
            => SendAsync<AuthUserRedactedIdentity>(HttpMethod.Get, "/FindRedactedUser?searchInfo=" + ConvertToString(searchInfo), null, 200, cancellationToken);

        public Task GeneratePinAsync(string userId, NotificationMedium notificationMedium) => GeneratePinAsync(userId, notificationMedium, CancellationToken.None);

        public Task GeneratePinAsync(string userId, NotificationMedium notificationMedium, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Post, "/GeneratePin?userId=" + ConvertToString(userId) + "&notificationMedium=" + ConvertToString(notificationMedium), null, 200, cancellationToken);

        public Task ForgotUsernameAsync(string email) => ForgotUsernameAsync(email, CancellationToken.None);

        public Task ForgotUsernameAsync(string email, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Post, "/ForgotUsername?email=" + ConvertToString(email), null, 200, cancellationToken);

        public Task SetPasswordAsync(ChangePasswordRequest body) => SetPasswordAsync(body, CancellationToken.None);

        public Task SetPasswordAsync(ChangePasswordRequest body, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Post, "/SetPassword", body, 200, cancellationToken);
    }
}
