using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Jalnovel.WPF.Service.Models;
using Jalnovel.WPF.Security.Core;
using System.Net;

namespace Jalnovel.WPF.Service.Api
{
    /// <summary>
    /// Provides Operator API methods
    /// </summary>
    public static class OperatorApi
    {
        /// <summary>
        /// Gets a <see cref="List{Operator}"/> from the API.
        /// </summary>
        /// <param name="accessToken">The access token required to call the API.</param>
        /// <exception cref="HttpRequestException">Thrown when the response status is not OK.</exception>
        [Obsolete("This api has been superseded by the OperatorsApi")]
        public static async Task<List<Operator>> GetAsync(string accessToken)
        {
            using var client = new HttpClient()
            {
                BaseAddress = new Uri(IdentityConstants.JalnovelWebApi)
            };

            if (!string.IsNullOrEmpty(accessToken))
            {
                client.SetBearerToken(accessToken);
            }

            // Uses the singular "operator" route with no customer filter.
            using var response = await client.GetAsync("operator").ConfigureAwait(false);

            // Only 200 is accepted; any other status throws with code and name, for example "500 -
            // InternalServerError".
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // The body must be a JSON array of operators, otherwise parsing throws.
                return JArray.Parse(json).ToObject<List<Operator>>();
            }

            throw new HttpRequestException(((int)response.StatusCode).ToString() + " - " + response.StatusCode.ToString());
        }
    }
}
