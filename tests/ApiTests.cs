using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Jalnovel.Apps.OperatorIdCardManager.Service;
using Jalnovel.WPF.Security.Models;
using Jalnovel.WPF.Service.Api;
using Serilog;
using Xunit;

namespace Jalnovel.OperatorIdCardManager.Tests
{
    /// <summary>
    /// The service library's API calls against the stand-in server, as the signed-in user.
    /// </summary>
    [Collection("StandInServer")]
    public class ApiTests
    {
        private readonly StandInServerFixture fixture;

        public ApiTests(StandInServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task ResellerCompanyAndOperatorsAreListedWithoutArchivedCompanies()
        {
            // Only the reseller names are sorted before comparing; customers and operators are
            // compared in the order the calls return them.
            Assert.Equal(new[] { "Northern Site Supplies", "Southern Plant Hire" }, (await ResellersApi.GetAsync(Identity.AccessToken)).Select(r => r.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Bridge Builders", "Canal Works" }, (await CustomersApi.GetByResellerAsync(Identity.AccessToken, 2)).Select(c => c.Name));
            Assert.Equal(4, (await CustomersApi.GetAsync(Identity.AccessToken)).Count);

            var operators = await OperatorsApi.GetAsync(Identity.AccessToken, 20);
            Assert.Equal(new[] { "ABC123", "DEF456" }, operators.Select(o => o.OperatorId));
            Assert.Equal(87654321u, operators[1].CSCSId);
            Assert.Empty(await OperatorsApi.GetAsync(Identity.AccessToken, 21));
        }

        [Fact]
        public async Task FilterMatchesNameOrOperatorIdAndAnEmptyFilterRestoresAll()
        {
            var apiManager = new ApiManager(new LoggerConfiguration().CreateLogger());
            apiManager.AllOperators.AddRange(await OperatorsApi.GetAsync(Identity.AccessToken, 10));

            apiManager.PopulateFilteredOperatorList("MAS");
            Assert.Equal("Dan", apiManager.OperatorList.Single().FirstName);
            apiManager.PopulateFilteredOperatorList("4d5e");
            Assert.Equal("Eve", apiManager.OperatorList.Single().FirstName);
            apiManager.PopulateFilteredOperatorList(string.Empty);
            Assert.Equal(2, apiManager.OperatorList.Count);
        }

        [Fact]
        public async Task CardIsAllocatedToOneOperatorOfTheCustomer()
        {
            // The second call names DEF456 in lower case and still matches, because the server
            // compares operator ids without regard to case. The server then clears the card from
            // ABC123 of the same customer and gives it to DEF456, hence null then CAFE0001.
            Assert.Equal(HttpStatusCode.OK, (await OperatorsApi.AllocateCustomCardToOperator(Identity.AccessToken, 20, "ABC123", "CAFE0001")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await OperatorsApi.AllocateCustomCardToOperator(Identity.AccessToken, 20, "def456", "CAFE0001")).StatusCode);
            Assert.Equal(new string[] { null, "CAFE0001" }, (await OperatorsApi.GetAsync(Identity.AccessToken, 20)).Select(o => o.CustomCardId));

            // Held by an operator of another customer.
            Assert.Equal(HttpStatusCode.Conflict, (await OperatorsApi.AllocateCustomCardToOperator(Identity.AccessToken, 20, "ABC123", "0A1B2C3D")).StatusCode);
            // None of the operators the user can see for customer 21 is ABC123, so the server
            // answers 404 before it looks at the card.
            Assert.Equal(HttpStatusCode.NotFound, (await OperatorsApi.AllocateCustomCardToOperator(Identity.AccessToken, 21, "ABC123", "CAFE0002")).StatusCode);
        }

        [Fact]
        public async Task ToolsManufacturersAllOperatorsAndTheAppVersionLog()
        {
            Assert.Equal("Breaker", (await ToolsApi.GetAsync(Identity.AccessToken, 10)).Single().Name);
            Assert.Equal(2, (await ManufacturersApi.GetAsync(Identity.AccessToken)).Count);
#pragma warning disable CS0618 // the obsolete API is still part of the library
            // OperatorApi reads api/operator, which the server answers with the operators of every
            // customer of the user's resellers, four here.
            Assert.Equal(4, (await OperatorApi.GetAsync(Identity.AccessToken)).Count);
#pragma warning restore CS0618

            Assert.Equal(HttpStatusCode.OK, (await AppUserVersionApi.LogAppUserVersion(Identity.AccessToken, 20, "CardManager", "1.0 0")).StatusCode);
            // The server adds the signed-in user's name to each logged version and keeps it in
            // VersionLog, which the fixture exposes for this check.
            Assert.Contains(fixture.Server.VersionLog, e => (string)e["appName"] == "CardManager" && (int)e["customerId"] == 20 && (string)e["appVersion"] == "1.0 0");
        }
    }
}
