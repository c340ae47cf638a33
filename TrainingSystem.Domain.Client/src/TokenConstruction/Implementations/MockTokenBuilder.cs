/*
 * Implements ITokenBuilder without contacting any token server. Every token, user info and
 * revocation result is a new object built by NBuilder, CurrentUserId is always "TestUser", and the
 * two UpdateAndSet methods leave the HttpClient unchanged and return an empty string.
 */
using IdentityModel.Client;
using System.Net.Http;
using System.Threading.Tasks;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using FizzWare.NBuilder;

namespace TrainingSystem.Domain.Client.TokenConstruction.Implementations
{
    public class MockTokenBuilder
        : ITokenBuilder
    {
        public string CurrentPassword { get; set; }
        public string CurrentUsername { get; set; }
        public string CurrentUserId { get { return "TestUser"; } }

        public Task<UserInfoResponse> CurrentUserDetailsAsync()
            => Task.FromResult(Builder<UserInfoResponse>.CreateNew().Build());

        public Task<TokenRevocationResponse> RevokeTokenAsync()
            => Task.FromResult(Builder<TokenRevocationResponse>.CreateNew().Build());

        public Task<TokenResponse> SetOrGetClientTokenAsync()
            => Task.FromResult(Builder<TokenResponse>.CreateNew().Build());

        public Task<TokenResponse> SetOrGetTokenAsync()
            => Task.FromResult(Builder<TokenResponse>.CreateNew().Build());

        /// <summary>
        /// No Authorization header is set here, so requests sent through BaseClient with this
        /// builder go out without a bearer token.
        /// </summary>
        public Task<string> UpdateAndSetClientTokenAsync(HttpClient clientToSetTokenOn)
            => Task.FromResult(string.Empty);

        public Task<string> UpdateAndSetTokenAsync(HttpClient clientToSetTokenOn)
            => Task.FromResult(string.Empty);
    }
}
