using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Jalnovel.WPF.Service.Models;
using Jalnovel.WPF.Security.Core;
using System.Net;

namespace Jalnovel.WPF.Service.Api
{
    /// <summary>
    /// Provides Customer API methods
    /// </summary>
    public static class CustomersApi
    {
        /// <summary>
        /// Gets a <see cref="List{Customer}"/> from the API.
        /// </summary>
        /// <param name="accessToken">The access token required to call the API.</param>
        /// <exception cref="HttpRequestException">Thrown when the response status is not OK.</exception>
        public static async Task<List<Customer>> GetAsync(string accessToken)
        {
            using var client = new HttpClient()
            {
                BaseAddress = new Uri(IdentityConstants.JalnovelWebApi)
            };

            // Without a token the request is still sent, and an unauthorized reply then surfaces
            // as an exception below.
            if (!string.IsNullOrEmpty(accessToken))
            {
                client.SetBearerToken(accessToken);
            }

            using var response = await client.GetAsync("customers").ConfigureAwait(false);

            // Only 200 is accepted; anything else, such as 204, throws with the code and name, for
            // example "401 - Unauthorized".
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Archived customers are returned here too, unlike the reseller-filtered call
                // below.
                return JArray.Parse(json).ToObject<List<Customer>>();
            }

            throw new HttpRequestException(((int)response.StatusCode).ToString() + " - " + response.StatusCode.ToString());
        }

        /// <summary>
        /// Gets a <see cref="List{Customer}"/> by ResellerId from the API.
        /// </summary>
        /// <param name="accessToken">The access token required to call the API.</param>
        /// <param name="resellerId">The reseller id to return customers for.</param>
        /// <exception cref="HttpRequestException">Thrown when the response status is not OK.</exception>
        public static async Task<List<Customer>> GetByResellerAsync(string accessToken, int resellerId)
        {
            using var client = new HttpClient()
            {
                BaseAddress = new Uri(IdentityConstants.JalnovelWebApi)
            };

            if (!string.IsNullOrEmpty(accessToken))
            {
                client.SetBearerToken(accessToken);
            }

            // The reseller id is placed in the path, so this endpoint returns customers for that
            // reseller only.
            using var response = await client.GetAsync($"customers/{resellerId}").ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var allCustomers = JArray.Parse(json).ToObject<List<Customer>>();

                // Archived customers are dropped on the client, so the result may be shorter than
                // what the server sent, or empty.
                return allCustomers.Where(c => c.IsArchived == false).ToList();
            }

            // Non-200 replies throw with the numeric status and its name, for example "403 -
            // Forbidden".
            throw new HttpRequestException(((int)response.StatusCode).ToString() + " - " + response.StatusCode.ToString());
        }
    }
}
