using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J24CampaignTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J24CampaignTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        private void InsertCampaign(int id, string name, DateTime start, DateTime end)
        {
            _fixture.Insert("MarkAct", ("MA_ID", id), ("MA_Name", name), ("MA_Type", 1), ("MA_Flags", 0), ("MA_ScaledCampaign", 0), ("MA_AssignedToSubterritories", 0), ("MA_FulfillmentUsage", "OneGroup"), ("MA_ConditionsMetBy", "EitherGroup"),
                ("MA_InstorePeriodStart", start.ToString("yyyy-MM-dd")), ("MA_InstorePeriodEnd", end.ToString("yyyy-MM-dd")));
            _fixture.Insert("MarkActRow", ("MA_ID", id), ("PRD_ID", id));
            _fixture.Insert("Product", ("prd_id", id), ("prd_realid", "P" + id), ("prd_name", "J24 product " + id), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0));
        }

        [Fact]
        public async Task CampaignListHoldsTheCampaignsRunningInTheComingDays()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            InsertCampaign(24001, "J24 Summer", DateTime.Today.AddDays(-3), DateTime.Today.AddDays(3));
            InsertCampaign(24002, "J24 Next year", DateTime.Today.AddYears(1), DateTime.Today.AddYears(1).AddDays(7));

            var presenter = await _fixture.Context.CurrentUser.GetCampaignsPresenterAsync();
            var campaigns = await (await presenter.GetCampaignListPresenterAsync()).GetCampaignCollectionAsync();

            Assert.Contains(campaigns, x => x.Name == "J24 Summer");
            Assert.DoesNotContain(campaigns, x => x.Name == "J24 Next year");
            Assert.True(await presenter.CountAllCampaignAsync() >= 2);
        }
    }
}
