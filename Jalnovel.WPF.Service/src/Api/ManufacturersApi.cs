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
    /// Provides Manufacturers API methods
    /// </summary>
    public static class ManufacturersApi
    {
        /// <summary>
        /// Gets a <see cref="List{Manufacturer}"/> from the API.
        /// </summary>
        /// <param name="accessToken">The access token required to call the API.</param>
        /// <exception cref="HttpRequestException">Thrown when the response status is not OK.</exception>
        public static async Task<List<Manufacturer>> GetAsync(string accessToken)
        {
            using var client = new HttpClient()
            {
                BaseAddress = new Uri(IdentityConstants.JalnovelWebApi)
            };

            if (!string.IsNullOrEmpty(accessToken))
            {
                client.SetBearerToken(accessToken);
            }

            // The trailing slash is part of the relative route sent to the server.
            using var response = await client.GetAsync("manufacturers/").ConfigureAwait(false);

            // Only 200 is accepted; any other status throws with code and name, for example "404 -
            // NotFound".
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // The body must be a JSON array, otherwise parsing throws.
                return JArray.Parse(json).ToObject<List<Manufacturer>>();
            }

            throw new HttpRequestException(((int)response.StatusCode).ToString() + " - " + response.StatusCode.ToString());
        }
    }
}
