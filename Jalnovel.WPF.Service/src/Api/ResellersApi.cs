using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Jalnovel.WPF.Service.Models;
using System.Net;
using Jalnovel.WPF.Security.Core;

namespace Jalnovel.WPF.Service.Api
{
    /// <summary>
    /// Provides Reseller API methods
    /// </summary>
    public static class ResellersApi
    {
        /// <summary>
        /// Gets a <see cref="List{Reseller}"/> from the API.
        /// </summary>
        /// <param name="accessToken">The access token required to call the API.</param>
        /// <exception cref="HttpRequestException">Thrown when the response status is not OK.</exception>
        public static async Task<List<Reseller>> GetAsync(string accessToken)
        {
            // A new client is created per call and its base address comes from the shared identity
            // constants.
            using var client = new HttpClient()
            {
                BaseAddress = new Uri(IdentityConstants.JalnovelWebApi)
            };

            // Apply token
            if (!string.IsNullOrEmpty(accessToken))
            {
                client.SetBearerToken(accessToken);
            }

            // Response
            using var response = await client.GetAsync("resellers").ConfigureAwait(false);

            // Only 200 counts as success; any other status, including other 2xx codes, becomes an
            // exception carrying the numeric and named status, for example "404 - NotFound".
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // The body must be a JSON array; an object or empty body makes the parse throw.
                return JArray.Parse(json).ToObject<List<Reseller>>();
            }

            throw new HttpRequestException(((int)response.StatusCode).ToString() + " - " + response.StatusCode.ToString());
        }
    }
}
