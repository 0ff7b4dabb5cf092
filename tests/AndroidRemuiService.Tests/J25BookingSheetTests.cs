using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J25BookingSheetTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J25BookingSheetTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        private void InsertSheet(int id, int salesTeamId, string name, int deactivated = 0)
        {
            _fixture.Insert("BookingSheet", ("BS_ID", id), ("ST_ID", salesTeamId), ("BS_Name", name), ("BS_IntType", "Official"),
                ("BS_Status", "Approved"), ("BS_Deactivated", deactivated), ("BS_Enabled", 1), ("BS_SignatureRequired", 0), ("BS_ValidFrom", "2020-01-01"));
        }

        [Fact]
        public async Task TheCustomerListsTheActiveSheetsOfItsSalesTeams()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 25000, 25000);
            _fixture.Insert("Config", ("CFG_Name", "BookingSheet"), ("CFG_Kind", "Configuration"), ("CFG_DATASD", "<Configuration version=\"1.3\" />"));
            InsertSheet(25001, 25000, "J25 autumn");
            InsertSheet(25002, 25999, "J25 other team");
            InsertSheet(25003, 25000, "J25 deactivated", 1);

            var presenter = await customer.GetBookingSheetsPresenterAsync();
            var definitions = (await presenter.GetBookingSheetDefinitionsAsync()).ToList();

            var sheet = Assert.Single(definitions);
            Assert.Equal("J25 autumn", sheet.Name);
            Assert.Equal(25001, sheet.BookingSheetDefinitionInternalId);
            Assert.True(sheet.Enabled);
        }
    }
}
