/*
 * Tests for compensation documents: which stored compensations a customer lists as final, and how
 * a new compensation item is built and filled inside a visit. The first test seeds only Order_tab
 * compensation rows in several statuses and reads them back through the customer. The second seeds
 * a complete visit setup before restarting the fixture: sales team, customer, appointment,
 * compensation document type, trip id range, product with barcode and van stock. It then starts a
 * trip and the visit, creates a draft, and adds an item whose quantity is set by scanning the
 * barcode. Everything it starts is reverted, cancelled or ended in order, the last two in a
 * finally block.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.WorkingDay;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Xunit;

namespace AndroidRemuiService.Tests
{
    /// <summary>
    /// The shared xUnit collection supplies the one ApplicationLayerFixture that these tests insert
    /// into.
    /// </summary>
    [Collection(ApplicationLayerCollection.Name)]
    public class J26CompensationTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J26CompensationTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Seeds a compensation for customer and team 26000, created by user 7, with a single
        /// "Created" log entry. ORD_TotalD (121.5) and ORD_Total (100) are given different values
        /// so the test can tell which one is read as the total. stornoId stays null unless it is
        /// passed.
        /// </summary>
        private void InsertCompensation(int id, string number, string status, string stornoId = null)
        {
            _fixture.Insert("Order_tab", ("ORD_TID", id), ("ORD_IntType", "Compensation"), ("ORD_CompensationID", number), ("ORD_Status", status),
                ("ORD_StornoID", stornoId), ("CUS_ID", 26000), ("ST_ID", 26000), ("USR_ID", 7), ("ORD_DeliveryDate", "2026-11-02"),
                ("ORD_TotalD", 121.5m), ("ORD_Total", 100m), ("ORD_MarkedForSettlement", 0));
            _fixture.Insert("Order_tabLog", ("ORD_TID", id), ("ORDL_Status", "Created"), ("ORDL_Date", "2026-11-01 10:00:00"));
        }

        [Fact]
        public async Task TheCustomerListsItsFinalCompensationsButNotDrafts()
        {
            // Seeds customer 26000 in team 26000 and returns the customer object the compensations
            // are read from.
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 26000, 26000);
            InsertCompensation(26001, "C-26001", "Created");
            // One Storno row carries a storno id and one does not; only the one with the id is
            // expected in the final list.
            InsertCompensation(26002, "C-26002", "Storno", "S-26002");
            // A draft must never show up among the final compensations.
            InsertCompensation(26003, "C-26003", "Draft");
            InsertCompensation(26004, "C-26004", "Storno");

            var compensations = (await customer.GetFinalCompensationAsync()).ToList();

            // The numbers are sorted before comparing, so the order the list returns them in does
            // not matter.
            Assert.Equal(new[] { "C-26001", "C-26002" }, compensations.Select(x => x.CompensationNumber).OrderBy(x => x).ToArray());
            var created = compensations.Single(x => x.CompensationNumber == "C-26001");
            Assert.Equal(CompensationStatus.Created, created.Status);
            // 121.5 is the ORD_TotalD value, not the ORD_Total of 100.
            Assert.Equal(121.5m, created.TotalValue);
            // The stored status Storno is reported as Cancelled.
            Assert.Equal(CompensationStatus.Cancelled, compensations.Single(x => x.CompensationNumber == "C-26002").Status);
        }

        /// <summary>
        /// A new compensation item takes the product's default unit, PCS, when the compensation
        /// type's configuration sets no unit. Scanning the product's barcode then sets the item's
        /// quantity to 1.
        /// </summary>
        [Fact]
        public async Task ACompensationItemTakesTheDefaultUnitWhenItsTypeLeavesItOut()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            // The appointment starts ten minutes ago. Run at 00:05, that would be 23:55 of the day
            // before, so start is raised to today's midnight.
            var start = DateTime.Now.AddMinutes(-10);
            // Kept on today's list when the test runs just after midnight.
            start = start < DateTime.Today ? DateTime.Today : start;
            _fixture.Insert("SalesTeam", ("ST_ID", 26100), ("ST_Name", "J26 team"), ("ST_RealID", "ST26100"));
            _fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", 26100));
            _fixture.Insert("Customer", ("CUS_ID", 26101), ("CUS_INTTYPE", 1), ("CUS_Distrib", 0), ("CUS_Flags", 0), ("CUS_Name", "J26 Market"), ("CUS_RealID", "C26101"));
            _fixture.Insert("CustomerST", ("CUS_ID", 26101), ("ST_ID", 26100), ("CST_Flags", 0), ("CST_HardListing", 0), ("CST_DocumentSignatureIsMandatory", 0), ("CST_DocumentPONumberIsMandatory", 0));
            // Codelist entry with key 26100, which the appointment's APP_Type refers to, made
            // available to team 26100.
            _fixture.Insert("Codelist", ("CL_ID", 106), ("CL_KEY", 26100), ("CL_TParam", "J26 visit"), ("CL_SeqNo", 1), ("CL_Flags", 0));
            _fixture.Insert("CodelistST", ("CL_ID", 106), ("CL_KEY", 26100), ("ST_ID", 26100));
            // Appointment 26100 for the fixture user at customer 26101. Its times are written with
            // the UTC offset and the invariant culture, so the stored text does not depend on the
            // machine's locale.
            _fixture.Insert("Appointment", ("APP_ID", 26100), ("APP_Type", 26100), ("USR_ID", ApplicationLayerFixture.UserId), ("CUS_ID", 26101),
                ("APP_Start", start.ToString("yyyy-MM-dd HH:mm:sszzz", CultureInfo.InvariantCulture)), ("APP_End", start.AddHours(1).ToString("yyyy-MM-dd HH:mm:sszzz", CultureInfo.InvariantCulture)),
                ("APP_Status", 1), ("APP_Priority", 1), ("APP_Flags", 0));
            // The compensation type "J26 return" that the test picks by name. Its configuration
            // element has no child settings, so no unit is given for items.
            _fixture.Insert("CodeList", ("CL_ID", 211), ("CL_KEY", 26100), ("CL_TParam", "J26 return"), ("CL_Flags", 0));
            _fixture.Insert("CodelistST", ("CL_ID", 211), ("CL_KEY", 26100), ("ST_ID", 26100));
            _fixture.Insert("DocumentTypeConfiguration", ("CL_ID", 211), ("CL_KEY", 26100), ("DTC_Configuration", "<Configuration version=\"1.5\" />"));
            // A TRIP_ID range from 26100 to 26199 on device 1, used by the trip started below.
            _fixture.Insert("TABID", ("TB_ID", 26100), ("DEV_ID", 1), ("TB_NAME", "TRIP_ID"), ("TB_MINID", 26100), ("TB_ACTUALID", 26100), ("TB_MAXID", 26199));
            _fixture.Insert("Product", ("prd_id", 26100), ("prd_realid", "P26100"), ("prd_name", "J26 Juice"), ("prd_price", 2), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0), ("PRD_DefaultPackagingUnit", "PCS"));
            _fixture.Insert("ProductST", ("PRD_ID", 26100), ("ST_ID", 26100), ("PST_Flags", 8));
            _fixture.Insert("ProdPackU", ("PPU_ID", 26100), ("PRD_ID", 26100), ("PPU_Name", "PCS"), ("PPU_Qty", 1m));
            // The product's barcode, which is scanned below to fill the item.
            _fixture.Insert("ProdBarCode", ("PRD_ID", 26100), ("PRDBC_ID", "2610000000001"));
            // A user with a van (warehouse) compensates only products it holds.
            using (var database = new Database(new SQLiteConnection(_fixture.DatabasePath), ApplicationLayerFixture.Key))
            {
                // The insert-select adds 5 units of product 26100 to every Stock row of the
                // fixture user: one ProdAvail row per stock, and none if the user has no stock.
                database.ExecuteNonQuery("insert into ProdAvail (PRD_ID, STO_ID, PRA_Quantity) select 26100, STO_ID, 5 from Stock where USR_ID = " + ApplicationLayerFixture.UserId);
            }
            // Restarted after the direct database write and the inserts, so the activity list
            // below starts from the seeded rows.
            _fixture.Restart();
            // Reads today's activities only, with no subordinate or external calendar sources, and
            // then picks appointment 26100 from them.
            var list = (await new ActivitiesPresenter().GetActivitiesListPresenterAsync(DateTime.Today, DateTime.Today, true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value;
            var visit = (CustomerActivity)(await list.GetAllActivitiesAsync()).Single(x => x.ActivityInternalId == 26100);
            await new TripPresenter().StartNewTripAsync();
            try
            {
                // The visit must start before its compensations presenter is requested; Result
                // true means it started.
                Assert.True((await visit.StartActivityAsync(null)).Result);
                var compensations = await visit.GetCompensationsPresenterAsync();
                var type = (await compensations.GetAvailableCompensationTypesSTDataAsync((await compensations.GetAvailableCompensationTypesAsync()).Single(x => x.Value == "J26 return"))).Single();
                var draft = await (await compensations.CreateNewCompensationDraftAsync(type)).PrepareForEditAsync(type);
                // Asks for the first ten products; only product 26100 is expected.
                var product = Assert.Single(await (await draft.GetAvailableCompensationProductsAsync()).GetProductCollectionAsync(0, 10));
                var items = product.EditableCompensationItemListPresenter;
                // The item is created with a null argument, and its unit then falls back to the
                // product's default, PCS.
                var item = await items.CreateNewEditableCompensationItemAsync(null);
                Assert.Equal("PCS", (await item.GetUnitAsync()).Name);
                // Scanning is started before the barcode is set and stopped only after the wait,
                // so the scanned code is processed before the quantity is checked.
                draft.CompensationBarcodeProcessor.StartBarcodeScanning();
                ApplicationSessionContext.Instance.BarcodeScanner.SetScannedBarcode("2610000000001");
                await draft.CompensationBarcodeProcessor.WaitForAllOperationFinishedAsync();
                draft.CompensationBarcodeProcessor.StopBarcodeScanning();
                Assert.Equal(1, item.Quantity);
                Assert.Equal(ValidationStatus.IsValid, await item.GetValidationStatusAsync());
                Assert.Equal(ValidationStatus.IsValid, await product.GetValidationStatusAsync());
                // Reverted before the finally block cancels the visit and ends the trip.
                await draft.RevertChangesAsync();
            }
            finally
            {
                await visit.CancelInProgressActivityAsync();
                await new TripPresenter().EndCurrentTripAsync();
            }
        }
    }
}
