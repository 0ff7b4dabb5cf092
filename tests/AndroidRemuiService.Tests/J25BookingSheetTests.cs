/*
 * Tests how a customer's booking sheets are listed and how a suggested sheet becomes an order. The
 * first test checks that only sheets of the customer's own sales team that are not deactivated are
 * returned. The second builds a sheet with one product group, product, packaging unit and
 * assignment, then checks that the suggested order created from it validates. Both tests reuse the
 * customer and permission helpers of J46DraftAndPermissionTests. Both also rely on InsertSheet
 * adding the BookingSheet configuration row before the first sheet.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core;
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

        /// <summary>
        /// Static so the BookingSheet configuration row is inserted only once for all tests. xUnit
        /// builds a new instance of the class per test, so an instance field would be reset each
        /// time and the row would be inserted again.
        /// </summary>
        private static bool _configurationInserted;

        /// <summary>
        /// Every sheet is approved, enabled, needs no signature and is valid from 2020-01-01. Only
        /// the sales team, deactivation flag and type vary, with defaults of 0 and "Official".
        /// </summary>
        private void InsertSheet(int id, int salesTeamId, string name, int deactivated = 0, string type = "Official")
        {
            if (!_configurationInserted)
            {
                _fixture.Insert("Config", ("CFG_Name", "BookingSheet"), ("CFG_Kind", "Configuration"), ("CFG_DATASD", "<Configuration version=\"1.3\" />"));
                _configurationInserted = true;
            }
            _fixture.Insert("BookingSheet", ("BS_ID", id), ("ST_ID", salesTeamId), ("BS_Name", name), ("BS_IntType", type),
                ("BS_Status", "Approved"), ("BS_Deactivated", deactivated), ("BS_Enabled", 1), ("BS_SignatureRequired", 0), ("BS_ValidFrom", "2020-01-01"));
        }

        [Fact]
        public async Task TheCustomerListsTheActiveSheetsOfItsSalesTeams()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 25000, 25000);
            // Sheet 25001 belongs to the customer's team 25000 and is active. It is the only one
            // of the three sheets that should be listed.
            InsertSheet(25001, 25000, "J25 autumn");
            // Team 25999 is not the customer's team, so this sheet must be filtered out.
            InsertSheet(25002, 25999, "J25 other team");
            // Same team as 25001 but deactivated (flag 1), so it must be filtered out too.
            InsertSheet(25003, 25000, "J25 deactivated", 1);

            var presenter = await customer.GetBookingSheetsPresenterAsync();
            var definitions = (await presenter.GetBookingSheetDefinitionsAsync()).ToList();

            // Assert.Single fails if either the other-team sheet or the deactivated sheet is
            // returned.
            var sheet = Assert.Single(definitions);
            Assert.Equal("J25 autumn", sheet.Name);
            Assert.Equal(25001, sheet.BookingSheetDefinitionInternalId);
            Assert.True(sheet.Enabled);
        }

        [Fact]
        public async Task ASuggestedOrderListsAndValidatesTheProductsOfItsSheet()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 25100, 25100);
            // Turns off hard listing and the mandatory signature and PO number for customer 25100,
            // so the validation asserts below run with these settings off.
            JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "update CustomerST set CST_HardListing = 0, CST_DocumentSignatureIsMandatory = 0, CST_DocumentPONumberIsMandatory = 0 where CUS_ID = 25100");
            InsertSheet(25101, 25100, "J25 suggested", type: "Suggested");
            // The group belongs to sheet 25101 and uses packaging unit PCS, the same unit name as
            // the ProdPackU row inserted below.
            _fixture.Insert("BookingSheetProductGroup", ("BSPG_ID", 25101), ("BS_ID", 25101), ("BSPG_Name", "J25 drinks"), ("BSPG_PackagingUnit", "PCS"), ("BSPG_DiscountType", "FixedRate"));
            _fixture.Insert("Product", ("prd_id", 25101), ("prd_realid", "P25101"), ("prd_name", "J25 Tea"), ("prd_price", 2), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0));
            _fixture.Insert("ProdPackU", ("PPU_ID", 25101), ("PRD_ID", 25101), ("PPU_Name", "PCS"), ("PPU_Qty", 1m));
            // This assignment links product 25101 into group 25101. Without it the group would
            // have no products and Assert.Single on the products would fail.
            _fixture.Insert("BookingSheetProductAssignment", ("BSPG_ID", 25101), ("PRD_ID", 25101), ("BSPA_SeqNo", 1));

            var presenter = await customer.GetBookingSheetsPresenterAsync();
            // Inserted with type "Suggested", so the cast is expected to succeed. It throws
            // InvalidCastException if a different definition type comes back.
            var definition = (SuggestedBookingSheetDefinition)(await presenter.GetBookingSheetDefinitionsAsync()).Single(x => x.BookingSheetDefinitionInternalId == 25101);
            var order = await definition.CreateAsync();

            var group = Assert.Single(await order.GetAvailableProductGroupsAsync());
            var product = Assert.Single(await group.GetProductsAsync());
            Assert.True(product.CanAddToBasket);
            // Setting 3 on the group's only product is expected to show up as 3 in the group's
            // SuggestedQty.
            await product.SetSuggestedQtyAsync(3);
            Assert.Equal(3, group.SuggestedQty);
            Assert.Equal(ValidationStatus.IsValid, await product.GetValidationStatusAsync());
            Assert.Equal(ValidationStatus.IsValid, await order.GetValidationStatusAsync());
            // After a suggested quantity is set, the group counts as suggested, while no group is
            // confirmed yet.
            Assert.Single(await order.GetSuggestedProductGroupsAsync());
            Assert.Empty(await order.GetConfirmedProductGroupsAsync());
        }
    }
}
