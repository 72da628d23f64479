using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel;
using IdentityModel.Client;
using Jalnovel.WPF.Security.Core;

namespace Jalnovel.WPF.Security.Models
{
    /// <summary>
    /// The signed-in user: a code sign-in against the sign-in server, and the tokens it gave.
    /// </summary>
    public static class Identity
    {
        private static string refreshToken;

        public static string AccessToken { get; private set; }

        public static UserToken UserIdToken { get; private set; }

        public static UserToken UserAccessToken { get; private set; }

        /// <summary>
        /// The authorize address of a code sign-in that redirects to the callback address.
        /// </summary>
        public static string GetIdentityRequestUrl()
        {
            return new RequestUrl(IdentityConstants.AuthorizeEndpoint).CreateAuthorizeUrl(
                clientId: IdentityConstants.ClientId,
                responseType: OidcConstants.ResponseTypes.Code,
                scope: IdentityConstants.Scopes,
                redirectUri: IdentityConstants.CallbackUri);
        }

        /// <summary>
        /// Exchanges the code of the authorize response for tokens; false for an error answer.
        /// </summary>
        public static async Task<bool> AuthorizeAsync(Thinktecture.IdentityModel.Client.AuthorizeResponse response)
        {
            if (response.IsError)
            {
                return false;
            }

            using (var client = new HttpClient())
            {
                return Keep(await client.RequestAuthorizationCodeTokenAsync(new AuthorizationCodeTokenRequest
                {
                    Address = IdentityConstants.TokenEndpoint,
                    ClientId = IdentityConstants.ClientId,
                    Code = response.Code,
                    RedirectUri = IdentityConstants.CallbackUri
                }).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Asks for new tokens with the refresh token; true when they came back.
        /// </summary>
        public static async Task<bool> RefreshUserAccessToken()
        {
            using (var client = new HttpClient())
            {
                return Keep(await client.RequestRefreshTokenAsync(new RefreshTokenRequest
                {
                    Address = IdentityConstants.TokenEndpoint,
                    ClientId = IdentityConstants.ClientId,
                    RefreshToken = refreshToken
                }).ConfigureAwait(false));
            }
        }

        private static bool Keep(TokenResponse tokens)
        {
            if (tokens.IsError)
            {
                return false;
            }

            AccessToken = tokens.AccessToken;
            refreshToken = tokens.RefreshToken ?? refreshToken;
            UserAccessToken = new UserToken(tokens.AccessToken);
            if (tokens.IdentityToken != null)
            {
                UserIdToken = new UserToken(tokens.IdentityToken);
            }

            return true;
        }
    }
}
