using System;
using System.Net.Http;
using System.Threading.Tasks;
using Jalnovel.WPF.Security.Models;
using Jalnovel.WPF.Service.Api;
using Thinktecture.IdentityModel.Client;
using Xunit;

namespace Jalnovel.OperatorIdCardManager.Tests
{
    [Collection("StandInServer")]
    public class SignInTests
    {
        [Fact]
        public async Task SignedInUserHasNameTokenTimesAndOpensTheApi()
        {
            Assert.True(await Identity.AuthorizeAsync(await StandInServerFixture.SignInAsync("bob")));

            Assert.Equal("Bob Fielding", Identity.UserIdToken.Name);
            Assert.InRange(DateTime.Now, Identity.UserAccessToken.NotBefore.AddSeconds(-5), Identity.UserAccessToken.Expires);
            Assert.Equal(2, (await ResellersApi.GetAsync(Identity.AccessToken)).Count);
        }

        [Fact]
        public async Task ErrorCallbackIsNotAuthorised()
        {
            // A callback with an error and no code makes AuthorizeAsync answer false.
            Assert.False(await Identity.AuthorizeAsync(new AuthorizeResponse("http://localhost:5081/signin-callback?error=access_denied")));
        }

        [Fact]
        public async Task RefreshBringsANewTokenThatOpensTheApi()
        {
            var before = Identity.AccessToken;

            Assert.True(await Identity.RefreshUserAccessToken());

            // The refresh grant gives a new access token, and the server drops the refresh token
            // it used.
            Assert.NotEqual(before, Identity.AccessToken);
            Assert.NotEmpty(await CustomersApi.GetAsync(Identity.AccessToken));
        }

        [Fact]
        public async Task CallWithoutAValidTokenIsRefused()
        {
            var error = await Assert.ThrowsAsync<HttpRequestException>(() => CustomersApi.GetAsync("not-a-token"));
            // The library turns the server's 401 into an HttpRequestException with this message.
            Assert.Equal("401 - Unauthorized", error.Message);
        }
    }
}
