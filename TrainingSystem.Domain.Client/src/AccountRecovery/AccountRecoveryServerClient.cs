// Routes are {BaseUrl}/{Action}, values in the query.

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

        private Task<TResult> SendAsync<TResult>(HttpMethod method, string path, object body)
            => SendAsync<TResult>(TokenBuilder.UpdateAndSetClientTokenAsync, method, path, body, 200, CancellationToken.None);

        public Task<AuthUserRedactedIdentity> FindRedactedUserAsync(string searchInfo)
            => SendAsync<AuthUserRedactedIdentity>(HttpMethod.Get, "/FindRedactedUser?searchInfo=" + ConvertToString(searchInfo), null);

        public Task GeneratePinAsync(string userId, NotificationMedium notificationMedium)
            => SendAsync<object>(HttpMethod.Post, "/GeneratePin?userId=" + ConvertToString(userId) + "&notificationMedium=" + ConvertToString(notificationMedium), null);

        public Task ForgotUsernameAsync(string email)
            => SendAsync<object>(HttpMethod.Post, "/ForgotUsername?email=" + ConvertToString(email), null);

        public Task SetPasswordAsync(ChangePasswordRequest body)
            => SendAsync<object>(HttpMethod.Post, "/SetPassword", body);
    }
}
