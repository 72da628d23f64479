using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Jalnovel.WPF.Service.Models;
using System.Net;
using System.Net.Http.Headers;
using Jalnovel.WPF.Security.Core;

namespace Jalnovel.WPF.Service.Api
{
    /// <summary>
    /// Provides Operator API methods
    /// </summary>
    public static class OperatorsApi
    {
        /// <summary>
        /// Gets a <see cref="List{Operator}"/> from the API.
        /// </summary>
        /// <param name="accessToken">The access token required to call the API.</param>
        /// <param name="customerId">The customer id as an int filtering the operators.</param>
        /// <exception cref="HttpRequestException">Thrown when the response status is not OK.</exception>
        public static async Task<List<Operator>> GetAsync(string accessToken, int customerId)
        {
            using var client = new HttpClient()
            {
                BaseAddress = new Uri(IdentityConstants.JalnovelWebApi)
            };

            if (!string.IsNullOrEmpty(accessToken))
            {
                client.SetBearerToken(accessToken);
            }

            // The customer id in the path limits the result to that customer's operators.
            using HttpResponseMessage response = await client.GetAsync($"operators/{customerId}").ConfigureAwait(false);

            // Only 200 is accepted; any other status throws with code and name, for example "404 -
            // NotFound".
            if (response != null && response.StatusCode == HttpStatusCode.OK)
            {
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                return JArray.Parse(json).ToObject<List<Operator>>();
            }

            throw new HttpRequestException(((int)response.StatusCode).ToString() + " - " + response.StatusCode.ToString());
        }

        /// <summary>
        /// Allocates a custom card to an operator using provided parameters from the API.
        /// </summary>
        /// <param name="accessToken">The access token required to call the API.</param>
        /// <param name="customerId">The customer id.</param>
        /// <param name="operatorExternalId">The op id used by external systems.</param>
        /// <param name="customCardId">The custom card id.</param>
        /// <returns>The response of the API call.</returns>
        public static async Task<HttpResponseMessage> AllocateCustomCardToOperator(string accessToken, int customerId, string operatorExternalId, string customCardId)
        {
            using var client = new HttpClient()
            {
                BaseAddress = new Uri(IdentityConstants.JalnovelWebApi)
            };

            if (!string.IsNullOrEmpty(accessToken))
            {
                client.SetBearerToken(accessToken);
            }

            // The member names are the JSON keys the server reads.
            var payload = new
            {
                operatorExternalId = operatorExternalId,
                customerId = customerId,
                customCardId = customCardId
            };

            var json = JsonConvert.SerializeObject(payload);

            using HttpContent content = new StringContent(json);

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // No status check is made here; the caller must inspect the returned response to know
            // whether the card was allocated.
            return await client.PostAsync("operators/postallocatecustomcard", content);
        }
    }
}
