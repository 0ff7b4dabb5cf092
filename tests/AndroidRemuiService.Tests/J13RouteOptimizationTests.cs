/*
 * Seeds three visits on one day for the test user and checks that route optimisation reorders them
 * nearest first, and that accepting the result rewrites their start times. InsertVisit adds a
 * customer with coordinates, links it to sales team 13000, and books a one-hour appointment of
 * activity type 13000 for the test user. A Config row selects the optimisation type, and it is
 * deleted in finally so that later tests in the shared database do not see it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J13RouteOptimizationTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J13RouteOptimizationTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        private void InsertVisit(int id, DateTime start, double latitude, double longitude)
        {
            _fixture.Insert("Customer", ("CUS_ID", id), ("CUS_INTTYPE", 1), ("CUS_Name", "J13 Customer " + id), ("CUS_RealID", "J13-" + id), ("CUS_Distrib", 0), ("CUS_Flags", 0), ("CUS_Lat", latitude), ("CUS_Long", longitude));
            _fixture.Insert("CustomerST", ("CUS_ID", id), ("ST_ID", 13000));
            // Start and end are stored as text in the yyyy-MM-dd HH:mm:ss form, which the
            // datetime() call in StartOf reads back.
            _fixture.Insert("Appointment", ("APP_ID", id), ("APP_RealID", "J13-" + id), ("CUS_ID", id), ("USR_ID", ApplicationLayerFixture.UserId), ("APP_Type", 13000), ("APP_Status", 1),
                ("APP_Start", start.ToString("yyyy-MM-dd HH:mm:ss")), ("APP_End", start.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss")));
        }

        private string StartOf(int id)
        {
            // datetime() brings the stored start into one text form, so two starts can be compared
            // as ordinal strings.
            return JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "SELECT datetime(APP_Start) FROM Appointment WHERE APP_ID = " + id);
        }

        [Fact]
        public async Task OptimizingTheDayOrdersVisitsNearestFirstAndAcceptSavesTheirStarts()
        {
            var day = DateTime.Today.AddDays(113);
            _fixture.Insert("User_TabST", ("ST_ID", 13000), ("USR_ID", ApplicationLayerFixture.UserId));
            // Activity type: on location (1) and dispatching (2).
            _fixture.Insert("CodeList", ("cl_id", 106), ("cl_key", 13000), ("cl_flags", 3), ("cl_tparam", "J13 Visit"));
            // Visit 13003 lies about 0.01 degrees from 13001, and 13002 about half a degree away.
            // Nearest first is therefore 13001, 13003, 13002, even though the booked starts are 9,
            // 10 and 11 o'clock in id order.
            InsertVisit(13001, day.AddHours(9), 50.00, 14.00);
            InsertVisit(13002, day.AddHours(10), 50.50, 14.50);
            InsertVisit(13003, day.AddHours(11), 50.01, 14.01);
            _fixture.Insert("Config", ("CFG_ID", 13000), ("CFG_Name", "MapToken"),
                ("CFG_DATASD", "<Configuration><RouteOptimizationType>Google</RouteOptimizationType><GoogleMapsApiKey>x</GoogleMapsApiKey></Configuration>"));
            try
            {
                using (new JobServer(_fixture))
                {
                    // The presenter is created inside the job server's using block, so the
                    // availability check and the optimisation run while the server is up.
                    var presenter = await new ActivitiesPresenter().GetOptimizeDailyActivitiesPresenterAsync(day);
                    Assert.True(await presenter.IsOptimizationAvailableAsync());

                    Assert.Equal(OptimizationResultType.Successfully, await presenter.OptimizeAsync(null));

                    var visits = (await presenter.GetCalendarItemsAsync()).OfType<CustomerActivity>().Select(x => x.ActivityInternalId).ToList();
                    Assert.Equal(new int?[] { 13001, 13003, 13002 }, visits);
                    await presenter.AcceptAsync();
                    // After Accept, 13003 must start before 13002, which reverses the booked
                    // order; on failure the message shows both stored starts.
                    Assert.True(string.CompareOrdinal(StartOf(13003), StartOf(13002)) < 0, StartOf(13003) + " / " + StartOf(13002));
                }
            }
            finally
            {
                JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "DELETE FROM Config WHERE CFG_ID = 13000");
            }
        }
    }
}
