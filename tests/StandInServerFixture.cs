using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jalnovel.WPF.Security.Models;
using Thinktecture.IdentityModel.Client;
using Xunit;

namespace Jalnovel.OperatorIdCardManager.Tests
{
    /// <summary>
    /// Starts the stand-in server at the address of the test App.config and signs a user in
    /// through its authorize page, as the login window does.
    /// </summary>
    public sealed class StandInServerFixture : IDisposable
    {
        public StandInServerFixture()
        {
            Server = new StandInServer.StandInServer("http://localhost:5081/", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), TimeSpan.FromHours(1));
            Server.Start();
            Assert.True(Identity.AuthorizeAsync(SignInAsync("bob").Result).Result);
        }

        public StandInServer.StandInServer Server { get; }

        /// <summary>
        /// Opens the sign-in page, submits its form for the user, and answers with the callback
        /// address that the sign-in server redirects to.
        /// </summary>
        public static async Task<AuthorizeResponse> SignInAsync(string user)
        {
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var page = await client.GetStringAsync(Identity.GetIdentityRequestUrl());
                var fields = Regex.Matches(page, "type=\"hidden\" name=\"([^\"]*)\" value=\"([^\"]*)\"").Cast<Match>()
                    .ToDictionary(m => WebUtility.HtmlDecode(m.Groups[1].Value), m => WebUtility.HtmlDecode(m.Groups[2].Value));
                fields["user"] = user;
                var response = await client.PostAsync("http://localhost:5081/connect/authorize", new FormUrlEncodedContent(fields));
                return new AuthorizeResponse(response.Headers.Location.AbsoluteUri);
            }
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("StandInServer")]
    public class StandInServerCollection : ICollectionFixture<StandInServerFixture>
    {
    }
}
