/*
 * Reports which version of an app a customer runs by posting a JSON object with appName,
 * appVersion and customerId to the web API's appuserversionlog/postappuserversion endpoint. A new
 * HttpClient is built for each call against IdentityConstants.JalnovelWebApi, and a bearer token
 * is attached only when a non-empty one is given.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Jalnovel.WPF.Security.Core;

namespace Jalnovel.WPF.Service.Api
{
    public class AppUserVersionApi
    {
        public static async Task<HttpResponseMessage> LogAppUserVersion(string accessToken, int customerId, string appName, string appVersion)
        {
            using var client = new HttpClient()
            {
                BaseAddress = new Uri(IdentityConstants.JalnovelWebApi)
            };

            if (!string.IsNullOrEmpty(accessToken))
            {
                client.SetBearerToken(accessToken);
            }

            var payload = new
            {
                appName,
                appVersion,
                customerId
            };

            var json = JsonConvert.SerializeObject(payload);

            using HttpContent content = new StringContent(json);

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // The response is handed back without any status check, so the caller must inspect its
            // status code.
            return await client.PostAsync("appuserversionlog/postappuserversion", content);
        }
    }
}
