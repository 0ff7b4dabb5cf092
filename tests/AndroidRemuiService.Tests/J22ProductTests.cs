/*
 * Checks the product presenter over rows inserted into the shared database: listing, an empty VAT
 * field, combo availability, and listings and restricted products that outlive a restart. Each
 * presenter test calls GetConfigurationErrorAsync before asking for the product collection, then
 * reads up to 1000 products from offset 0 and picks its own row by id. The two restart tests rely
 * on a fixture restart dropping rows stamped with an earlier day while keeping today's.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Products.Configurations;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J22ProductTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J22ProductTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task ProductPresenterListsTheProducts()
        {
            _fixture.Insert("Product", ("prd_id", 22001), ("prd_realid", "P22001"), ("prd_name", "J22 Cola"), ("prd_price", 1.5), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0));
            var presenter = new ProductPresenter();
            // Called before the collection is requested, as in every presenter test here; its
            // result is not checked.
            await presenter.GetConfigurationErrorAsync();
            var list = await presenter.GetProductCollectionAsync();
            // The product is picked by id, so the order of the page does not matter as long as it
            // falls within the first 1000.
            var products = await list.GetProductsAsync(0, 1000);
            var product = products.Single(x => x.ProductInternalId == 22001);
            Assert.Equal("J22 Cola", product.Name);
            Assert.Equal("P22001", product.Id);
        }

        /// <summary>
        /// A product list configured to show the VAT column, for a product that has no VAT.
        /// </summary>
        [Fact]
        public async Task TheVatFieldOfAProductWithoutVatIsEmpty()
        {
            _fixture.Insert("Product", ("prd_id", 22003), ("prd_realid", "P22003"), ("prd_name", "J22 Water"), ("prd_price", 0.5), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0));
            var presenter = new ProductPresenter();
            await presenter.GetConfigurationErrorAsync();
            var products = await (await presenter.GetProductCollectionAsync()).GetProductsAsync(0, 1000);

            // No insert here gives this product a VAT, so the VAT field is expected to be null
            // rather than zero.
            Assert.Null(await products.Single(x => x.ProductInternalId == 22003).GetFieldValueAsync(ProductConfigurableFields.VAT));
        }

        /// <summary>
        /// A combo whose member is counted in a unit without a pack row (eaches): the member's
        /// stock of 8 makes 4 combos of 2 in the warehouse holding it.
        /// </summary>
        [Fact]
        public async Task AComboIsAvailableWhereItsMemberIsInStock()
        {
            _fixture.Insert("Stock", ("STO_ID", 22300), ("STO_RealID", "WH22300"), ("STO_Name", "J22 warehouse"), ("STO_Type", "LocalWarehouse"));
            _fixture.Insert("Product", ("prd_id", 22301), ("prd_realid", "P22301"), ("prd_name", "J22 Duo"), ("prd_price", 3), ("prd_flags", 0), ("prd_comboproduct", 1), ("PRD_BarcodeDefault", 0));
            // Only the combo gets a ProdPackU row; none is added for the member's EA unit.
            _fixture.Insert("ProdPackU", ("PPU_ID", 22301), ("PRD_ID", 22301), ("PPU_Name", "PCS"), ("PPU_Qty", 1m));
            _fixture.Insert("Product", ("prd_id", 22302), ("prd_realid", "P22302"), ("prd_name", "J22 Juice"), ("prd_price", 1.5), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0));
            // Two of product 22302 make one combo, so a stock of 8 gives 8 / 2 = 4 combos.
            _fixture.Insert("ComboProductMember", ("CPRD_ParentProductID", 22301), ("CPRD_MemberProductID", 22302), ("CPRD_QTY", 2), ("CPRD_Unit", "EA"));
            _fixture.Insert("ProdAvail", ("PRD_ID", 22302), ("STO_ID", 22300), ("PRA_Quantity", 8));
            var presenter = new ProductPresenter();
            await presenter.GetConfigurationErrorAsync();
            var combo = (await (await presenter.GetProductCollectionAsync()).GetProductsAsync(0, 1000)).Single(x => x.ProductInternalId == 22301);

            // Only warehouse 22300 holds stock of the member, so exactly one availability is
            // expected.
            var availability = Assert.Single(await combo.GetProductAvailabilitiesAsync());
            Assert.Equal("J22 warehouse", availability.Warehouse.Name);
            Assert.Equal(4m, availability.Quantity);
        }

        /// <summary>
        /// The customer is in two sales teams; only team 22201 lists a product (through a listing
        /// node of its headquarters). Team 22201's listing is built today, team 22202's on an
        /// earlier day: a restart, which drops the earlier day's listings, keeps today's rows.
        /// </summary>
        [Fact]
        public async Task TodaysListingOfOneSalesTeamSurvivesARestart()
        {
            // Headquarters 22200 sits in team 22201 with the id path /22200/, which is the prefix
            // of the shop's path /22200/22201/.
            _fixture.Insert("CustomerST", ("CUS_ID", 22200), ("ST_ID", 22201), ("CST_IDPath", "/22200/"));
            _fixture.Insert("Customer", ("CUS_ID", 22201), ("CUS_INTTYPE", 1), ("CUS_Name", "J22 Shop"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("CustomerST", ("CUS_ID", 22201), ("ST_ID", 22201), ("CST_IDPath", "/22200/22201/"));
            // The shop's second team link has no id path and no listing behind it.
            _fixture.Insert("CustomerST", ("CUS_ID", 22201), ("ST_ID", 22202));
            _fixture.Insert("Hierarchy", ("HIE_ID", 22201), ("HIE_IntType", 3));
            // The node ties hierarchy 22201 to headquarters 22200, and the listing row below puts
            // product 22201 on that node.
            _fixture.Insert("HierarchyNode", ("HIE_ID", 22201), ("HIN_ID", 22201), ("HIN_CustomerHQ", 22200));
            _fixture.Insert("ListingRow2Hierarchy", ("HIE_ID", 22201), ("HIN_ID", 22201), ("PRD_ID", 22201), ("LR2H_LISTED", 1), ("LR2H_Flags", 0));
            // This first check is what builds today's listing rows; the update below then
            // backdates team 22202's rows.
            Assert.True(await (await (await new CustomerPresenter().GetAvailableCustomersAsync()).GetCustomerAsync(22201)).CheckExistAnyProductListedAtCustomerAsync());
            using (var database = new Database(new SQLiteConnection(_fixture.DatabasePath), ApplicationLayerFixture.Key))
            {
                // Only team 22202 is backdated, so team 22201's rows, the only ones that list the
                // product, stay stamped with today.
                database.ExecuteNonQuery("update InsertedListedProducts set InsertDate = datetime('now', '-1 day') where CustomerId = 22201 and SalesTeamId = 22202");
            }

            _fixture.Restart();

            // The check still holds after the restart, because the rows that list the product were
            // kept.
            Assert.True(await (await (await new CustomerPresenter().GetAvailableCustomersAsync()).GetCustomerAsync(22201)).CheckExistAnyProductListedAtCustomerAsync());
        }

        /// <summary>
        /// The customer's restricted products of team 22402 were worked out today, those of team
        /// 22401 on an earlier day: a restart drops the earlier day's rows only.
        /// </summary>
        [Fact]
        public void TodaysRestrictedProductsOfOneSalesTeamSurviveARestart()
        {
            // Team 22401's rows are stamped one day back and team 22402's with the current time.
            foreach (var (salesTeamId, day) in new[] { (22401, -1), (22402, 0) })
            {
                _fixture.Insert("RestrictedProducts", ("CustomerId", 22400), ("SalesTeamId", salesTeamId), ("ProductId", 22400));
                // The "s" format writes a sortable date and time without a zone, taken here in
                // UTC.
                _fixture.Insert("InsertedRestrictedProducts", ("CustomerId", 22400), ("SalesTeamId", salesTeamId), ("InsertDate", DateTime.UtcNow.AddDays(day).ToString("s")));
            }

            _fixture.Restart();

            // If the earlier day's rows are dropped, group_concat returns just 22402; a leftover
            // 22401 would show up in the joined list.
            Assert.Equal("22402", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "select group_concat(SalesTeamId) from RestrictedProducts where CustomerId = 22400"));
        }
    }
}
