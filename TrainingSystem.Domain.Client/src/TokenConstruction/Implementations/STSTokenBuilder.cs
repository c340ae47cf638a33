/*
 * Obtains OAuth tokens from a security token server located through its discovery document, using
 * IdentityModel: a password-flow token together with the user's info, and a separate
 * client-credentials token. Both tokens are cached in fields and reused until they expire; the
 * UpdateAndSet methods fetch or reuse a token and put it on a given HttpClient as the bearer
 * header. CurrentUsername and CurrentPassword must be set before SetOrGetTokenAsync runs, and
 * CurrentUserId is readable only after it succeeds. RevokeTokenAsync revokes whichever tokens are
 * still valid and then clears all cached state.
 */
using Common.Error;
using Common.Error.Exceptions;
using IdentityModel.Client;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;

namespace TrainingSystem.Domain.Client.TokenConstruction.Implementations
{
    public class STSTokenBuilder
        : ITokenBuilder
    {
        #region Private Fields

        /// <summary>
        /// Kept as the string form of the Uri given to the constructor and passed to each discovery
        /// request.
        /// </summary>
        private string _securityTokenServerUrl;
        private string _clientId;
        private string _clientSecret;
        private string _scope;

        private string _Username;

        private string _Password;

        /// <summary>
        /// Password-flow token; it is replaced only when a full refresh in SetOrGetTokenAsync
        /// succeeds.
        /// </summary>
        private TokenResponse _token;
        /// <summary>
        /// Client-credentials token, cached independently of _token and refreshed only by
        /// SetOrGetClientTokenAsync.
        /// </summary>
        private TokenResponse _clientToken;
        /// <summary>
        /// User info fetched with the current password-flow token; it is the source of
        /// CurrentUserId.
        /// </summary>
        private UserInfoResponse _userInfo;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Read by SetOrGetTokenAsync when building the password request, so a missing password
        /// fails there through NullOrEmptyFatal.
        /// </summary>
        public string CurrentPassword
        {
            get
            {
                Validation.Ck(v =>
                {
                    v.NullOrEmptyFatal("Password must be set, on the TokenBuilder, before use.", _Password);
                });
                return _Password;
            }

            set { _Password = value; }
        }

        public string CurrentUsername
        {
            get
            {
                Validation.Ck(v => { v.NullOrEmptyFatal("Username must be set, on the TokenBuilder, before use.", _Username); });
                return _Username;
            }

            set { _Username = value; }
        }

        /// <summary>
        /// Returns the value of the first claim whose type, upper-cased, is "SUB", so "sub" and
        /// "Sub" both match. _userInfo is null until SetOrGetTokenAsync succeeds and again after
        /// RevokeTokenAsync.
        /// </summary>
        public string CurrentUserId
        {
            get
            {
                Validation.Ck(v =>
                {
                    v.NullThrow("The user information was not set. Did you set the Username/Password then do a SetOrGetTokenAsync?", _userInfo);
                    v.True("The subject claim was not present.", _userInfo.Claims.Where(cl => cl.Type.ToUpper() == "SUB").Any());
                });
                return _userInfo.Claims.Where(cl => cl.Type.ToUpper() == "SUB").First().Value;
            }
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// The constructor needs no username or password; those are assigned through the properties
        /// later, before any password-flow request.
        /// </summary>
        public STSTokenBuilder(Uri securityTokenServerUrl, string clientId, string clientSecret, string scope)
        {
            _securityTokenServerUrl = securityTokenServerUrl.ToString();
            _clientId = clientId;
            _clientSecret = clientSecret;
            _scope = scope;

            ValidateArgs();
        }

        #endregion Public Constructors

        #region Private Methods

        private void ValidateArgs()
        {
            Validation.Ck(v =>
            {
                v.NullOrEmpty("The token server Url must not be null or empty.", _securityTokenServerUrl);
                v.NullOrEmpty("The client id must not be null or empty.", _clientSecret);
                v.NullOrEmpty("The client secret must not be null or empty.", _clientSecret);
                v.NullOrEmpty("The scope must not be null or empty.", _scope);
            });
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        ///     Sets or gets the current bearer token based on the <seealso cref="ITokenBuilder"/>
        ///     current state. Once the token is set it is set on the provided <seealso cref="HttpClient"/>.
        /// </summary>
        /// <param name="clientToSetTokenOn"></param>
        /// <returns></returns>
        public async Task<string> UpdateAndSetClientTokenAsync(HttpClient clientToSetTokenOn)
        {
            var t = await SetOrGetClientTokenAsync().ConfigureAwait(false);
            // SetBearerToken puts the token in the client's default Authorization header, so it
            // stays on that HttpClient for every later request it sends.
            clientToSetTokenOn.SetBearerToken(t.AccessToken);
            return t.AccessToken;
        }

        /// <summary>
        ///     Sets or gets the current bearer token based on the <seealso cref="ITokenBuilder"/>
        ///     current state. Once the token is set it is set on the provided <seealso cref="HttpClient"/>.
        /// </summary>
        /// <param name="clientToSetTokenOn"></param>
        /// <returns></returns>
        public async Task<string> UpdateAndSetTokenAsync(HttpClient clientToSetTokenOn)
        {
            var t = await SetOrGetTokenAsync();
            clientToSetTokenOn.SetBearerToken(t.AccessToken);
            return t.AccessToken;
        }

        /// <summary>
        ///     Obtains the current user details, requesting a password token first if needed.
        /// </summary>
        /// <returns></returns>
        public async Task<UserInfoResponse> CurrentUserDetailsAsync()
        {
            // The returned token is discarded. The call only ensures that _userInfo belongs to a
            // valid token, refetching both when the cached token is missing or expired.
            await SetOrGetTokenAsync();

            return _userInfo;
        }

        /// <summary>
        ///     Requests a password token using the resource owner password flow
        ///     based on the passed in values of: username and password.
        /// </summary>
        /// <returns></returns>
        public async Task<TokenResponse> SetOrGetTokenAsync()
        {
            // A token expires ExpiresIn seconds after the Date on its response. For example, Date
            // 12:00:00 with ExpiresIn 3600 counts as expired from 13:00:00 UTC on. Without a
            // response, the current time is used, so a positive ExpiresIn never counts as expired.
            if (_token == null || tokenIsExpired(_token))
            {
                using (var httpClientHandler = new HttpClientHandler())
                {
                    // Accepts the server certificate only when there are no SSL policy errors.
                    httpClientHandler.ServerCertificateCustomValidationCallback = (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, SslPolicyErrors errors) =>
                    {
                        return errors == SslPolicyErrors.None;
                    };

                    // Each refresh builds and disposes its own handler and client. The nested
                    // usings dispose the client before its handler.
                    using (var authClient = new HttpClient(httpClientHandler))
                    {
                        // The discovery document supplies the token and user-info endpoints used
                        // below.
                        var disco = await authClient.GetDiscoveryDocumentAsync(_securityTokenServerUrl).ConfigureAwait(false);

                        if (disco.IsError)
                        {
                            throw new OperationException("Error getting discovery document from STS: " + _securityTokenServerUrl + ", Error: " + disco.Error + ".");
                        }

                        // "openid profile" is added to the configured scope, for example "api1"
                        // becomes "api1 openid profile", because the user-info request below needs
                        // an openid-scoped token.
                        var tokenResponse = await authClient.RequestPasswordTokenAsync(new PasswordTokenRequest
                        {
                            Address = disco.TokenEndpoint,

                            ClientId = _clientId,
                            ClientSecret = _clientSecret,
                            Scope = _scope + " openid profile",
                            UserName = CurrentUsername,
                            Password = CurrentPassword
                        }).ConfigureAwait(false);

                        if (tokenResponse.IsError)
                        {
                            throw new OperationException("Error request password token from STS: " + _securityTokenServerUrl + ", Error: " + tokenResponse.Error + ".");
                        }

                        // If this call fails, _userInfo keeps the error response while _token
                        // still holds the previous token.
                        _userInfo = await authClient.GetUserInfoAsync(new UserInfoRequest
                        {
                            Address = disco.UserInfoEndpoint,
                            Token = tokenResponse.AccessToken
                        }).ConfigureAwait(false);

                        if (_userInfo.IsError)
                        {
                            throw new OperationException("Error user info from STS: " + _securityTokenServerUrl + ", Error: " + _userInfo.Error + ".");
                        }

                        // _token is assigned only after discovery, the token request and the
                        // user-info request have all succeeded, so any failure leaves the earlier
                        // token cached.
                        _token = tokenResponse;
                    }
                }
            }

            return _token;
        }

        /// <summary>
        ///     Requests a client token using the client credentials flow
        ///     based on the passed in values of: clientId and clientSecret.
        ///     Note that if there is already a client token which is not expired
        ///     it will be returned instead.
        /// </summary>
        /// <returns></returns>
        public async Task<TokenResponse> SetOrGetClientTokenAsync()
        {
            // The password-flow token is preferred when one is cached. If the cached client token
            // is still valid, the method returns _token when it is set, and _clientToken
            // otherwise.
            var ret = (_token) ?? (_clientToken);

            // Only _clientToken's expiry is checked. A new client token replaces ret, so after a
            // refresh the new client token is returned even when _token is set.
            if (_clientToken == null || tokenIsExpired(_clientToken))
            {
                using (var httpClientHandler = new HttpClientHandler())
                {
                    httpClientHandler.ServerCertificateCustomValidationCallback = (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, SslPolicyErrors errors) =>
                    {
                        return errors == SslPolicyErrors.None;
                    };

                    using (var authClient = new HttpClient(httpClientHandler))
                    {
                        var disco = await authClient.GetDiscoveryDocumentAsync(_securityTokenServerUrl).ConfigureAwait(false);

                        if (disco.IsError)
                        {
                            throw new OperationException("Error getting discovery document from STS: " + _securityTokenServerUrl + ", Error: " + disco.Error + ".");
                        }

                        var tokenResponse = await authClient.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest
                        {
                            Address = disco.TokenEndpoint,
                            ClientId = _clientId,
                            ClientSecret = _clientSecret,
                            Scope = _scope ?? ""
                        }).ConfigureAwait(false);

                        if (tokenResponse.IsError)
                        {
                            throw new OperationException("Error request password token from STS: " + _securityTokenServerUrl + ", Error: " + tokenResponse.Error + ".");
                        }
                        // The new token is both cached and returned.
                        ret = _clientToken = tokenResponse;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        ///     Revokes an existing token or ignores the request.
        /// </summary>
        /// <returns></returns>
        public async Task<TokenRevocationResponse> RevokeTokenAsync()
        {
            // Stays null when neither token is still valid, and in that case no request is made.
            TokenRevocationResponse ret = null;

            // True when at least one of the two tokens exists and has not expired.
            if ((_token != null && !tokenIsExpired(_token)) || (_clientToken != null && !tokenIsExpired(_clientToken)))
            {
                using (var httpClientHandler = new HttpClientHandler())
                {
                    httpClientHandler.ServerCertificateCustomValidationCallback = (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, SslPolicyErrors errors) =>
                    {
                        return errors == SslPolicyErrors.None;
                    };

                    using (var authClient = new HttpClient(httpClientHandler))
                    {
                        var disco = authClient.GetDiscoveryDocumentAsync(_securityTokenServerUrl);
                        disco.Wait(TimeSpan.FromSeconds(10));

                        if (disco.Result.IsError)
                        {
                            throw new OperationException("Error getting discovery document from STS: " + _securityTokenServerUrl + ", Error: " + disco.Result.Error + ".");
                        }

                        // The password-flow token is revoked first and then the client token. ret
                        // keeps only the last response, so when both are revoked the client
                        // token's response is returned.
                        if (_token != null && !tokenIsExpired(_token))
                        {
                            ret = await authClient.RevokeTokenAsync(new TokenRevocationRequest
                            {
                                Address = disco.Result.RevocationEndpoint,
                                ClientId = _clientId,
                                ClientSecret = _clientSecret,
                                Token = _token.AccessToken
                            });
                        }

                        if (_clientToken != null && !tokenIsExpired(_clientToken))
                        {
                            ret = await authClient.RevokeTokenAsync(new TokenRevocationRequest
                            {
                                Address = disco.Result.RevocationEndpoint,
                                ClientId = _clientId,
                                ClientSecret = _clientSecret,
                                Token = _clientToken.AccessToken
                            });
                        }

                        // Runs whether or not the revocation responses report errors. It drops
                        // both tokens and the user info, so the next SetOrGet call requests new
                        // ones.
                        Reset();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Clears all three cached values together, so CurrentUserId and CurrentUserDetailsAsync
        /// cannot report a user whose token has been dropped.
        /// </summary>
        private void Reset()
        {
            _clientToken = null;
            _token = null;
            _userInfo = null;
        }

        #endregion Public Methods

        #region Private Methods

        // A token's lifetime counts from the time on the STS's response (its Date header).
        private bool tokenIsExpired(TokenResponse token)
            => token == null ? true : token == null ? false : DateTime.UtcNow >= (token.HttpResponse?.Headers.Date ?? DateTimeOffset.UtcNow).UtcDateTime.AddSeconds(token.ExpiresIn);

        #endregion Private Methods
    }
}
