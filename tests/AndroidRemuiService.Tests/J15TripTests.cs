/*
 * Drives the working day through TripPresenter against the service that ApplicationLayerFixture
 * starts, and checks the shared session's CurrentTrip before and after Restart, which re-reads the
 * database. Each test first gives the device a TABID range of TRIP_ID values to start a trip with.
 * The second test also plants a visit for today, so that ending the trip has a visit to cancel.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.WorkingDay;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J15TripTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J15TripTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// The id range the server hands the device for new trips.
        /// </summary>
        private void InsertTripIds(int first)
        {
            // For first = 15000 the range runs from 15000 to 15099. The two tests pass 15000 and
            // 15100, so their TB_ID keys and ranges stay apart.
            _fixture.Insert("TABID", ("TB_ID", first), ("DEV_ID", 1), ("TB_NAME", "TRIP_ID"), ("TB_MINID", first), ("TB_ACTUALID", first), ("TB_MAXID", first + 99));
        }

        [Fact]
        public async Task StartingTheDayMakesARunningCurrentTripAndEndingItClearsIt()
        {
            var ctx = _fixture.Context;
            // This holds only if no trip is left running in the shared session; this test ends the
            // trip it starts, and so does the other test here.
            Assert.Null(ctx.CurrentTrip);
            InsertTripIds(15000);

            var start = await new TripPresenter().StartNewTripAsync();

            Assert.True(start.IsEverythingOk);
            Assert.Equal(TripStatus.Running, ctx.CurrentTrip.Status);
            // A start with the trip running and no visit in progress restores the trip.
            _fixture.Restart();
            Assert.Equal(TripStatus.Running, ctx.CurrentTrip.Status);

            var end = await new TripPresenter().EndCurrentTripAsync();

            Assert.True(end.IsEverythingOk);
            Assert.Null(ctx.CurrentTrip);
            // With the trip ended, a fresh start finds no running trip, so the session and
            // GetRunningTripAsync both come back null.
            _fixture.Restart();
            Assert.Null(ctx.CurrentTrip);
            Assert.Null(await new TripPresenter().GetRunningTripAsync());
        }

        [Fact]
        public async Task EndingTheDayCancelsTheVisitsNotMade()
        {
            InsertTripIds(15100);
            // A run at 10:00 gives 09:55. A run at 00:02 would give 23:57 of yesterday, which the
            // next line moves to 00:00 today.
            var start = DateTime.Now.AddMinutes(-5);
            // Kept on today's list when the test runs just after midnight.
            start = start < DateTime.Today ? DateTime.Today : start;
            _fixture.Insert("SalesTeam", ("ST_ID", 15101), ("ST_Name", "Team 15101"), ("ST_RealID", "ST15101"));
            _fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", 15101));
            _fixture.Insert("Customer", ("CUS_ID", 15101), ("CUS_INTTYPE", 1), ("CUS_Name", "J15 Shop"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("CustomerST", ("CUS_ID", 15101), ("ST_ID", 15101));
            // APP_Start and APP_End are local times with their offset, stored as text like every
            // value the fixture's Insert writes; the user reaches customer 15101 through team
            // 15101.
            _fixture.Insert("Appointment", ("APP_ID", 15101), ("USR_ID", ApplicationLayerFixture.UserId), ("CUS_ID", 15101), ("APP_Status", 1), ("APP_Priority", 1), ("APP_Flags", 0),
                ("APP_Start", start.ToString("yyyy-MM-dd HH:mm:sszzz", CultureInfo.InvariantCulture)), ("APP_End", start.AddHours(1).ToString("yyyy-MM-dd HH:mm:sszzz", CultureInfo.InvariantCulture)));
            Assert.True((await new TripPresenter().StartNewTripAsync()).IsEverythingOk);

            var end = await new TripPresenter().EndCurrentTripAsync();

            Assert.True(end.IsEverythingOk);
            // The visit was never made, so ending the trip both reports it and leaves it Cancelled
            // on today's list.
            Assert.Contains(15101, end.NotRealizedActivities.Select(x => x.ActivityInternalId));
            var list = (await new ActivitiesPresenter().GetActivitiesListPresenterAsync(DateTime.Today, DateTime.Today, true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value;
            Assert.Equal(ActivityStatus.Cancelled, (await list.GetAllActivitiesAsync()).Single(x => x.ActivityInternalId == 15101).Status);
        }
    }
}
