using System.Configuration;

namespace Jalnovel.WPF.Security.Core
{
    /// <summary>
    /// Addresses and settings of the web API and the sign-in server, read from the program's appSettings.
    /// </summary>
    public static class IdentityConstants
    {
        /// <summary>
        /// Base address of every API call; ends with '/'.
        /// </summary>
        public static readonly string JalnovelWebApi = ConfigurationManager.AppSettings["JalnovelWebApi"];

        /// <summary>
        /// Base address of the sign-in server; ends with '/'.
        /// </summary>
        public static readonly string IdentityServerUri = ConfigurationManager.AppSettings["IdentityServerUri"];

        public static readonly string ClientId = ConfigurationManager.AppSettings["IdentityClientId"];

        public static readonly string Scopes = ConfigurationManager.AppSettings["IdentityScopes"];

        /// <summary>
        /// The address the sign-in server redirects to with the authorize response.
        /// </summary>
        public static readonly string CallbackUri = ConfigurationManager.AppSettings["CallbackUri"];

        public static readonly int TokenExpirationCheckMinutes = int.Parse(ConfigurationManager.AppSettings["TokenExpirationCheckMinutes"] ?? "1");

        public static string AuthorizeEndpoint => IdentityServerUri + "connect/authorize";

        public static string TokenEndpoint => IdentityServerUri + "connect/token";
    }
}
