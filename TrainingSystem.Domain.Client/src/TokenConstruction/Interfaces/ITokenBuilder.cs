using IdentityModel.Client;
using System.Net.Http;
using System.Threading.Tasks;

namespace TrainingSystem.Domain.Client.TokenConstruction.Interfaces
{
    /// <summary>
    /// Obtains access tokens (password flow and client credentials flow) and puts them on an
    /// <seealso cref="HttpClient"/> as the bearer token.
    /// </summary>
    public interface ITokenBuilder
    {
        string CurrentPassword { get; set; }

        string CurrentUsername { get; set; }

        string CurrentUserId { get; }

        Task<UserInfoResponse> CurrentUserDetailsAsync();

        Task<TokenRevocationResponse> RevokeTokenAsync();

        Task<TokenResponse> SetOrGetClientTokenAsync();

        Task<TokenResponse> SetOrGetTokenAsync();

        Task<string> UpdateAndSetClientTokenAsync(HttpClient clientToSetTokenOn);

        Task<string> UpdateAndSetTokenAsync(HttpClient clientToSetTokenOn);
    }
}
