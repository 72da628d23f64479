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
    /// Provides Tool API methods
    /// </summary>
    public static class ToolsApi
    {
        /// <summary>
        /// Gets a <see cref="List{Tool}"/> from the API.
        /// </summary>
        /// <param name="accessToken">The access token required to call the API.</param>
        /// <param name="customerId">The customer id to return tools for.</param>
        /// <exception cref="HttpRequestException">Thrown when the response status is not OK.</exception>
        public static async Task<List<Tool>> GetAsync(string accessToken, int customerId)
        {
            using var client = new HttpClient()
            {
                BaseAddress = new Uri(IdentityConstants.JalnovelWebApi)
            };

            if (!string.IsNullOrEmpty(accessToken))
            {
                client.SetBearerToken(accessToken);
            }

            // The customer id in the path limits the result to that customer's tools.
            using var response = await client.GetAsync($"tools/{customerId}").ConfigureAwait(false);

            // Only 200 is accepted; any other status throws with code and name, for example "401 -
            // Unauthorized".
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Deserialized tools are not validated here; call Validate on each to apply the
                // attribute rules.
                return JArray.Parse(json).ToObject<List<Tool>>();
            }

            throw new HttpRequestException(((int)response.StatusCode).ToString() + " - " + response.StatusCode.ToString());
        }
    }
}
