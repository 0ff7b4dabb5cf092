/*
 * Checks locations and planograms on customer visits. A running visit must list only the valid
 * planograms of its sales team and must save a new location with an answered product question. A
 * non-compliance form answer must be refused until it is signed, and a stored verdict row must
 * read back as NonCompliant. A closed visit must show its customer's locations read-only and
 * refuse planograms. InsertVisitAsync inserts a closed appointment and wraps its business-layer
 * activity, loaded through CustomTaskScheduler.Schedule, which the tests also use for direct
 * business-layer calls.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Locations;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J35LocationPlanogramTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J35LocationPlanogramTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// A closed visit of the customer, as the activity list hands it on (no visit is running).
        /// </summary>
        private async System.Threading.Tasks.Task<CustomerActivity> InsertVisitAsync(int id, int customerId, int? type = null)
        {
            // When type is omitted, APP_Type is stored as null. Status 6 and fixed times make this
            // a closed visit.
            _fixture.Insert("Appointment", ("APP_ID", id), ("APP_Type", type), ("CUS_ID", customerId), ("USR_ID", ApplicationLayerFixture.UserId), ("APP_Status", 6),
                ("APP_Start", "2026-01-05 09:00:00"), ("APP_End", "2026-01-05 10:00:00"));
            // The activity is loaded and wrapped inside the scheduled delegate and returned only
            // after the await. The cast throws if activity id is not a customer activity.
            CustomerActivity activity = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var activities = new Ixritec.BusinessLayer.Activities.ActivityCollection(_fixture.Context.CurrentUser.BlUser);
                activities.LoadItems();
                activity = new CustomerActivity((Ixritec.BusinessLayer.Activities.CustomerActivity)activities.GetActivity(id));
            });
            return activity;
        }

        [Fact]
        public async System.Threading.Tasks.Task TheRunningVisitListsTheValidPlanogramsOfTheCustomersSalesTeam()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 35100, 35100);
            // The started program keeps the default sales team it read for its user, while the visit's
            // user reads it afresh: start anew now that team 35100 is the user's, as after a synchronization.
            _fixture.Restart();
            // For this customer, this turns off hard listing and the mandatory document signature
            // and PO number before the visit is started and finished.
            JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "update CustomerST set CST_HardListing = 0, CST_DocumentSignatureIsMandatory = 0, CST_DocumentPONumberIsMandatory = 0 where CUS_ID = 35100");
            // Finishing the visit reads the booking sheet configuration (J25 inserts the same row).
            JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "insert into Config (CFG_Name, CFG_Kind, CFG_DATASD) select 'BookingSheet', 'Configuration', '<Configuration version=\"1.3\" />' where not exists (select 1 from Config where CFG_Name = 'BookingSheet')");
            // Id ranges for TRIP_ID (from 35100) and LD_ID (from 35150), for the trip started
            // below and the location saved later.
            _fixture.Insert("TABID", ("TB_ID", 35100), ("DEV_ID", 1), ("TB_NAME", "TRIP_ID"), ("TB_MINID", 35100), ("TB_ACTUALID", 35100), ("TB_MAXID", 35199));
            _fixture.Insert("TABID", ("TB_ID", 35101), ("DEV_ID", 1), ("TB_NAME", "LD_ID"), ("TB_MINID", 35150), ("TB_ACTUALID", 35150), ("TB_MAXID", 35199));
            // Codelist 106 entry 35100 carries the same key as the appointment's APP_Type below,
            // and the CodelistST row links it to team 35100.
            _fixture.Insert("Codelist", ("CL_ID", 106), ("CL_KEY", 35100), ("CL_TParam", "J35 visit"), ("CL_SeqNo", 1), ("CL_Flags", 0));
            _fixture.Insert("CodelistST", ("CL_ID", 106), ("CL_KEY", 35100), ("ST_ID", 35100));
            var start = System.DateTime.Now.AddMinutes(-10);
            // Kept on today's list when the test runs just after midnight.
            start = start < System.DateTime.Today ? System.DateTime.Today : start;
            // Status 1 and a start ten minutes ago. The times include the zzz offset, unlike the
            // closed visits elsewhere.
            _fixture.Insert("Appointment", ("APP_ID", 35100), ("APP_Type", 35100), ("USR_ID", ApplicationLayerFixture.UserId), ("CUS_ID", 35100),
                ("APP_Start", start.ToString("yyyy-MM-dd HH:mm:sszzz")), ("APP_End", start.AddHours(1).ToString("yyyy-MM-dd HH:mm:sszzz")), ("APP_Status", 1), ("APP_Priority", 1), ("APP_Flags", 0));
            // Of the three planograms, only 35101 has the visit's team and no end date. 35102 has
            // a ValidTill in the past and 35103 has another team, so only "J35 Chiller" may be
            // listed.
            _fixture.Insert("Planogram", ("PLG_ID", 35101), ("PLG_RealID", "PLG35101"), ("PLG_Name", "J35 Chiller"), ("ST_ID", 35100), ("PLG_ValidFrom", "2020-01-01"));
            _fixture.Insert("Planogram", ("PLG_ID", 35102), ("PLG_RealID", "PLG35102"), ("PLG_Name", "J35 Expired"), ("ST_ID", 35100), ("PLG_ValidTill", "2021-01-01"));
            _fixture.Insert("Planogram", ("PLG_ID", 35103), ("PLG_RealID", "PLG35103"), ("PLG_Name", "J35 Other team"), ("ST_ID", 35999));
            // Reads today's activity list with no subordinate or external calendar sources, then
            // picks the inserted appointment 35100.
            var list = (await new ActivitiesPresenter().GetActivitiesListPresenterAsync(System.DateTime.Today, System.DateTime.Today, true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value;
            var visit = (CustomerActivity)(await list.GetAllActivitiesAsync()).Single(x => x.ActivityInternalId == 35100);
            // A new location belongs to the default sales team of the visit's user; its products are of the program's user's.
            int team = 0;
            // The team id is read on the scheduler and used for the area, element, product and
            // question rows below, so they belong to the visit user's default team.
            await CustomTaskScheduler.Schedule(() => team = visit.CustomerActivityBl.User.DefaultSalesTeam.SalesTeamInternalId);
            _fixture.Insert("Codelist", ("CL_ID", 720), ("CL_KEY", 35110), ("CL_TParam", "J35 Chiller area"), ("CL_Other", "J35 Group"));
            _fixture.Insert("CodelistST", ("CL_ID", 720), ("CL_KEY", 35110), ("ST_ID", team));
            _fixture.Insert("Codelist", ("CL_ID", 740), ("CL_KEY", 35120), ("CL_TParam", "J35 Shelf"), ("CL_Flags", 0));
            _fixture.Insert("CodelistST", ("CL_ID", 740), ("CL_KEY", 35120), ("ST_ID", team));
            _fixture.Insert("Product", ("PRD_ID", 35130), ("PRD_RealID", "P35130"), ("PRD_Name", "J35 Cola"), ("PRD_Price", 1), ("PRD_Flags", 0), ("PRD_ComboProduct", 0), ("PRD_BarcodeDefault", 0));
            _fixture.Insert("ProductST", ("PRD_ID", 35130), ("ST_ID", team));
            _fixture.Insert("LocationProductQuestion", ("LPQ_ID", 35140), ("LPQ_FieldID", "Number1"), ("LPQ_QuestionText", "J35 Facings"), ("LPQ_Mandatory", 0), ("LPQ_AnswerByScanner", 0), ("ST_ID", team));
            // A trip has to be started before the visit is started, and the start must report
            // everything OK.
            Assert.True((await new Ixritec.ApplicationLayer.WorkingDay.TripPresenter().StartNewTripAsync()).IsEverythingOk);
            try
            {
                Assert.True((await visit.StartActivityAsync(null)).Result);

                var planograms = (await (await visit.GetPlanogramsListPresenterAsync()).GetPlanogramsAsync()).ToList();

                Assert.Equal(new[] { "J35 Chiller" }, planograms.Select(x => x.Name));

                // A new location with a product, its question answered, is validated and saved.
                var location = await (await visit.GetLocationsAsync()).CreateNewLocationAsync();
                // "J35 Group" is the CL_Other of area 35110, whose single area is then set on the
                // location.
                var group = (await location.GetAvailableAreaGroupsAsync()).Single(x => x.Name == "J35 Group");
                location.SetArea((await group.GetLocationAreasAsync()).Single());
                var element = await location.AddElementAsync((await location.GetAvailableElementsAsync()).Single(x => x.Name == "J35 Shelf"));
                var available = await location.GetAvailableProductsForElementAsync(element);
                // Fetches the whole available collection, from 0 to Count, and picks the product
                // by name.
                var product = await element.AddProductAsync((await available.GetProductCollectionAsync(0, available.Count)).Single(x => x.Name == "J35 Cola"));
                ((Ixritec.ApplicationLayer.Locations.Questions.EditableNumericLocationQuestion)(await product.GetQuestionsAsync()).Single()).SetAnswer(4);
                Assert.True((await location.SaveAsync()).Result);
                // Exactly one LocationData row for the customer shows the save wrote one location.
                Assert.Equal("1", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "select count(*) from LocationData where CUS_ID = 35100"));
                Assert.True((await visit.FinishActivityAsync()).Result);
            }
            finally
            {
                // Runs even when finishing succeeded or an assertion failed, so no running visit
                // or trip is left for later tests.
                await visit.CancelInProgressActivityAsync();
                await new Ixritec.ApplicationLayer.WorkingDay.TripPresenter().EndCurrentTripAsync();
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task ANonCompliancePlanogramAnswerThatFailedValidationIsSavedWhenCorrected()
        {
            await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 35200, 35200);
            JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "update CustomerST set CST_HardListing = 0, CST_DocumentSignatureIsMandatory = 0, CST_DocumentPONumberIsMandatory = 0 where CUS_ID = 35200");
            // A hidden form with FRM_SignatureRequired set to 1; the unsigned first attempt below
            // is expected to fail.
            _fixture.Insert("Form", ("FRM_ID", 35200), ("FRM_RealID", "F35200"), ("FRM_Name", "J35 Non-compliance"), ("FRM_AvailableAt", "Visit"), ("FRM_HiddenInList", 1),
                ("FRM_Enabled", 1), ("FRM_Mandatory", 0), ("FRM_SignatureRequired", 1), ("FRM_AllowUseHistoricalAnswer", 0), ("FRM_AllowCopyHistoricalAnswer", 0), ("FRM_Placed", "2026-01-01"));
            // Links the form to team 35200 for planogram non-compliance.
            _fixture.Insert("PlanogramCompSurvey2ST", ("FRM_ID", 35200), ("ST_ID", 35200));
            _fixture.Insert("Planogram", ("PLG_ID", 35201), ("PLG_RealID", "PLG35201"), ("PLG_Name", "J35 Shelf end"), ("ST_ID", 35200));
            // Id ranges for FA_ID and PLGF_ID, both starting at 35200, for the saved form answer
            // and the fulfilment row.
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 35200), ("TB_NAME", "FA_ID"), ("TB_MINID", 35200), ("TB_ACTUALID", 35200), ("TB_MAXID", 35299));
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 35201), ("TB_NAME", "PLGF_ID"), ("TB_MINID", 35200), ("TB_ACTUALID", 35200), ("TB_MAXID", 35299));
            _fixture.Insert("Codelist", ("CL_ID", 106), ("CL_KEY", 35200), ("CL_TParam", "J35 audit visit"), ("CL_SeqNo", 1), ("CL_Flags", 0));
            // Visit type 35200 matches the codelist 106 key inserted above.
            var visit = await InsertVisitAsync(35200, 35200, 35200);
            Ixritec.BusinessLayer.Planograms.Planogram planogram = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var planograms = visit.CustomerActivityBl.Customer.GetPlanograms(visit.CustomerActivityBl);
                planograms.LoadItems();
                planogram = planograms.GetPlanogram(35201);
                var answer = planogram.GetFormToFillForNonCompliantPlanogram();
                // Not signed yet: nothing is saved and the planogram keeps its status.
                Assert.False(planogram.MarkAsNonCompliant(answer).Result);
                // A one-byte signature is enough for the second attempt to succeed.
                answer.Signature = new byte[] { 1 };
                Assert.True(planogram.MarkAsNonCompliant(answer).Result);
            });

            Assert.Equal(Ixritec.BusinessLayer.Planograms.PlanogramStatus.NonCompliant, planogram.Status);
            // Exactly one fulfilment row for the planogram, and it must carry an FA_ID.
            Assert.Equal("1", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "select count(*) from PlanogramFulFillment where PLG_ID = 35201 and FA_ID is not null"));
        }

        [Fact]
        public async System.Threading.Tasks.Task APlanogramMarkedNonCompliantInAVisitIsReadBackNonCompliant()
        {
            await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 35300, 35300);
            _fixture.Insert("Planogram", ("PLG_ID", 35301), ("PLG_RealID", "PLG35301"), ("PLG_Name", "J35 Checkout"), ("ST_ID", 35300));
            var visit = await InsertVisitAsync(35300, 35300);
            // The verdict row as MarkAsNonCompliant writes it: the status is the member's number.
            _fixture.Insert("PlanogramFulFillment", ("PLGF_ID", 35300), ("PLG_ID", 35301), ("PLGF_Status", (int)Ixritec.BusinessLayer.Planograms.PlanogramStatus.NonCompliant),
                ("APP_ID", 35300), ("USR_ID", ApplicationLayerFixture.UserId), ("CUS_ID", 35300), ("PLGF_Created", "2026-01-05 09:30:00"));
            // Starts as NotYetEvaluated so the assertion fails if the scheduled delegate never
            // sets the status.
            var status = Ixritec.BusinessLayer.Planograms.PlanogramStatus.NotYetEvaluated;

            await CustomTaskScheduler.Schedule(() =>
            {
                var planograms = visit.CustomerActivityBl.Customer.GetPlanograms(visit.CustomerActivityBl);
                planograms.LoadItems();
                status = planograms.GetPlanogram(35301).Status;
            });

            Assert.Equal(Ixritec.BusinessLayer.Planograms.PlanogramStatus.NonCompliant, status);
        }

        [Fact]
        public async System.Threading.Tasks.Task AClosedVisitListsTheCustomersLocationsReadOnlyAndNoPlanograms()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 35000, 35000);
            _fixture.Insert("Codelist", ("CL_ID", 720), ("CL_KEY", 35001), ("CL_TParam", "J35 Entrance"));
            // Two rows belong to customer 35000 and one to 35999. All three carry APP_ID 35009
            // rather than visit 35001, and LD_LocationArea 35001 points at the "J35 Entrance"
            // codelist row above.
            _fixture.Insert("LocationData", ("LD_ID", 35001), ("CUS_ID", 35000), ("APP_ID", 35009), ("LD_LocationArea", 35001), ("LD_IssuedAt", "2026-01-01 10:00:00"), ("ST_ID", 35000));
            _fixture.Insert("LocationData", ("LD_ID", 35002), ("CUS_ID", 35000), ("APP_ID", 35009), ("LD_LocationArea", 35001), ("LD_IssuedAt", "2026-01-02 10:00:00"), ("ST_ID", 35000));
            _fixture.Insert("LocationData", ("LD_ID", 35003), ("CUS_ID", 35999), ("APP_ID", 35009), ("LD_LocationArea", 35001), ("LD_IssuedAt", "2026-01-03 10:00:00"), ("ST_ID", 35000));
            var visit = await InsertVisitAsync(35001, 35000);

            var locations = (await visit.GetLocationsAsync()).GetLocations().ToList();

            // Only customer 35000's two rows are listed, although none belongs to visit 35001.
            Assert.Equal(2, locations.Count);
            Assert.All(locations, x => Assert.IsType<ReadOnlyLocation>(x));
            // Newest first: the day-2 location, then the day-1 location.
            Assert.Equal(new[] { 2, 1 }, locations.Select(x => x.DateCreated.Value.Day));
            Assert.Equal("J35 Entrance", (await locations[0].GetLocationAreaAsync()).Name);
            var days = (await visit.GetLocationsAsync()).GetLocationsGroupedByDay().ToList();
            // Each day becomes its own group, newest day first, and each group holds a single
            // location.
            Assert.Equal(new[] { new System.DateTime(2026, 1, 2), new System.DateTime(2026, 1, 1) }, days.Select(x => x.Date));
            Assert.All(days, x => Assert.Single(x.GetLocations()));
            // Planograms are shown only on the visit being run.
            await Assert.ThrowsAsync<System.InvalidOperationException>(() => visit.GetPlanogramsListPresenterAsync());
        }
    }
}
