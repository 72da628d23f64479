using System.Net.Http;
using IdentityModel.Client;

namespace Jalnovel.WPF.Security.Core
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Sends the access token as a bearer token with every request of this client.
        /// </summary>
        public static void SetBearerToken(this HttpClient client, string token)
        {
            AuthorizationHeaderExtensions.SetBearerToken(client, token);
        }
    }
}
