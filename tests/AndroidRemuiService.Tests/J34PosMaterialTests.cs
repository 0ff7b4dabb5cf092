/*
 * Checks point-of-sale materials in two ways. The first test lists a customer's materials through
 * the presenter and checks which rows appear, their order and their serial number types. The
 * second makes a trade asset audit's first save collide with an id already present, then saves
 * again. It restarts the fixture after setup and works on business-layer objects inside
 * CustomTaskScheduler.Schedule.
 */
using System.Linq;
using Ixritec.ApplicationLayer.PosMaterials;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J34PosMaterialTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J34PosMaterialTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Inserts a product and a POS detail row for it, with quantity 1. The real id is "POS"
        /// plus the id (34001 gives "POS34001"), which the list reports as PosMaterialId.
        /// </summary>
        private void InsertPosMaterial(int id, int customerId, int productId, string name, int combo, string serialNumber)
        {
            _fixture.Insert("Product", ("PRD_ID", productId), ("PRD_RealID", "P" + productId), ("PRD_Name", name), ("PRD_Price", 1), ("PRD_Flags", 0), ("PRD_ComboProduct", combo), ("PRD_BarcodeDefault", 0));
            _fixture.Insert("POSDetail", ("PD_ID", id), ("PD_RealID", "POS" + id), ("CUS_ID", customerId), ("PRD_ID", productId), ("PD_SerialNumber", serialNumber), ("PD_Quantity", 1));
        }

        [Fact]
        public async System.Threading.Tasks.Task CustomerListsItsPosMaterialsByNameWithTheirSerialNumbers()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 34000, 34000);
            InsertPosMaterial(34001, 34000, 34001, "J34 Fridge", 0, "SN-1");
            InsertPosMaterial(34002, 34000, 34002, "J34 Banner", 0, null);
            InsertPosMaterial(34003, 34000, 34003, "J34 Combo", 1, null);
            // This material belongs to customer 34999, not to customer 34000 whose list is read.
            InsertPosMaterial(34004, 34999, 34004, "J34 Elsewhere", 0, "SN-2");

            var materials = (await (await customer.GetCustomerPosMaterialsPresenterAsync()).GetPosMaterialsAsync()).ToList();

            // Only POS34002 ("J34 Banner") and POS34001 ("J34 Fridge") are expected, in name
            // order. The combo product 34003 and the other customer's 34004 are left out.
            Assert.Equal(new[] { "POS34002", "POS34001" }, materials.Select(x => x.PosMaterialId));
            // The banner has a null serial number and must come back as the type without one. The
            // fridge keeps "SN-1".
            Assert.IsType<PosMaterialWithoutSerialNumber>(materials[0]);
            Assert.Equal("SN-1", Assert.IsType<PosMaterialWithSerialNumber>(materials[1]).SerialNumber);
        }

        [Fact]
        public async System.Threading.Tasks.Task AnAuditWhoseSaveFailedIsWrittenWhenSavedAgain()
        {
            await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 34700, 34700);
            _fixture.Insert("HamOptionDef", ("HOD_ID", 34700), ("HOD_IntID", "SR_TRADE_ASSET_AUDIT"), ("HOD_Global", 1));
            _fixture.Insert("HamOptionItemDef", ("HOID_ID", 34701), ("HOD_ID", 34700), ("HOID_IntID", "SR_TRADE_ASSET_AUDIT.NORMAL"), ("HOID_Default", 0));
            _fixture.Insert("HamOptGlbConfig", ("HOD_ID", 34700), ("HOID_ID", 34701));
            // The PA_ID range runs from 34700 to 34799 with 34700 as the current value. The
            // existing audit below already holds that value.
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 34700), ("TB_NAME", "PA_ID"), ("TB_MINID", 34700), ("TB_ACTUALID", 34700), ("TB_MAXID", 34799));
            // An audit received from the server already holds the first id of the range, so the first save fails.
            _fixture.Insert("POSAudit", ("PA_ID", 34700), ("CUS_ID", 34999), ("USR_ID", ApplicationLayerFixture.UserId), ("PA_Placed", "2026-01-01 10:00:00"));
            _fixture.Insert("Appointment", ("APP_ID", 34700), ("CUS_ID", 34700), ("USR_ID", ApplicationLayerFixture.UserId), ("APP_Status", 6),
                ("APP_Start", "2026-01-05 09:00:00"), ("APP_End", "2026-01-05 10:00:00"));
            // Restarts only after all the setup rows are in the database, so the restarted program
            // finds them there.
            _fixture.Restart();

            await Ixritec.ApplicationLayer.Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                var activities = new Ixritec.BusinessLayer.Activities.ActivityCollection(_fixture.Context.CurrentUser.BlUser);
                activities.LoadItems();
                var visit = (Ixritec.BusinessLayer.Activities.CustomerActivity)activities.GetActivity(34700);
                var audit = visit.Customer.AddFullPosAudit(visit);
                // The first save throws because of the PA_ID collision. The second save must not
                // throw.
                Assert.ThrowsAny<System.Exception>(() => audit.Save());
                audit.Save();
            });

            // Exactly one audit row must exist for customer 34700. The pre-existing row with id
            // 34700 belongs to customer 34999 and isn't counted.
            Assert.Equal("1", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "select count(*) from POSAudit where CUS_ID = 34700"));
        }
    }
}
