/*
 * Checks a customer visit scheduled for today, end to end through the application layer, using the
 * shared fixture's database. Each test seeds its own rows in the 18000 range and reads the visit
 * back from today's activity list. One test adds a contact person as attendee, saves, and reloads
 * the list to check the attendee was stored. The other opens a trip, then drives the visit through
 * start, pause, restart and finish, checking the session context's current visit and the visit's
 * status.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.WorkingDay;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Xunit;

namespace AndroidRemuiService.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, so these tests share the fixture's
    /// database and session without running in parallel.
    /// </summary>
    [Collection(ApplicationLayerCollection.Name)]
    public class J18VisitTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J18VisitTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Today's scheduled visit at a customer of the user's sales team, as synchronized; read
        /// from the day's activity list as the calendar shows it.
        /// </summary>
        private async Task<CustomerActivity> InsertTodaysVisitAsync(int id)
        {
            // Ten minutes back, so the start lies in the past and the hour-long appointment covers
            // the present.
            var start = DateTime.Now.AddMinutes(-10);
            // Kept on today's list when the test runs just after midnight.
            start = start < DateTime.Today ? DateTime.Today : start;
            // Each seeded row is keyed by id, so different ids give visits that do not collide in
            // the shared database.
            _fixture.Insert("SalesTeam", ("ST_ID", id), ("ST_Name", "Team " + id), ("ST_RealID", "ST" + id));
            _fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", id));
            _fixture.Insert("Customer", ("CUS_ID", id), ("CUS_INTTYPE", 1), ("CUS_Name", "J18 Shop " + id), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("CustomerST", ("CUS_ID", id), ("ST_ID", id), ("CST_HardListing", 0), ("CST_DocumentSignatureIsMandatory", 0), ("CST_DocumentPONumberIsMandatory", 0));
            // Codelist 106 with key id is the visit type the appointment refers to through
            // APP_Type.
            _fixture.Insert("Codelist", ("CL_ID", 106), ("CL_KEY", id), ("CL_TParam", "J18 visit"), ("CL_SeqNo", 1), ("CL_Flags", 0));
            _fixture.Insert("CodelistST", ("CL_ID", 106), ("CL_KEY", id), ("ST_ID", id));
            // Times are written in invariant culture with the local UTC offset appended, so the
            // stored text does not depend on the machine's culture.
            _fixture.Insert("Appointment", ("APP_ID", id), ("APP_Type", id), ("USR_ID", ApplicationLayerFixture.UserId), ("CUS_ID", id),
                ("APP_Start", start.ToString("yyyy-MM-dd HH:mm:sszzz", CultureInfo.InvariantCulture)), ("APP_End", start.AddHours(1).ToString("yyyy-MM-dd HH:mm:sszzz", CultureInfo.InvariantCulture)),
                ("APP_Status", 1), ("APP_Priority", 1), ("APP_Flags", 0));
            var list = (await new ActivitiesPresenter().GetActivitiesListPresenterAsync(DateTime.Today, DateTime.Today, true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value;
            // Single throws if the seeded appointment is missing from today's list or appears
            // twice, and the cast fails if the activity is not a customer visit.
            return (CustomerActivity)(await list.GetAllActivitiesAsync()).Single(x => x.ActivityInternalId == id);
        }

        [Fact]
        public async Task AContactOfTheUsersSalesTeamIsSavedAsTheVisitsAttendee()
        {
            // A TABID row for ACO_ID with the range 18000 to 18999, seeded before the attendee is
            // saved.
            _fixture.Insert("TABID", ("TB_ID", 18001), ("DEV_ID", 1), ("TB_NAME", "ACO_ID"), ("TB_MINID", 18000), ("TB_ACTUALID", 18000), ("TB_MAXID", 18999));
            var visit = await InsertTodaysVisitAsync(18002);
            // A customer of type 2 with two name parts, used here as the contact person.
            _fixture.Insert("Customer", ("CUS_ID", 18003), ("CUS_INTTYPE", 2), ("CUS_Name", "Novotna"), ("CUS_Name2", "Eva"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            // A contact person belongs to the user's (default) sales team.
            using (var database = new Database(new SQLiteConnection(_fixture.DatabasePath), ApplicationLayerFixture.Key))
            {
                // The contact is linked to every team the user has at this point, including team
                // 18002 added just above.
                database.ExecuteNonQuery("insert into CustomerST (CUS_ID, ST_ID) select 18003, ST_ID from User_TabST where USR_ID = " + ApplicationLayerFixture.UserId);
            }
            var attendees = await visit.GetAttendingContactsPresenterAsync();
            // Single fails unless the contact appears exactly once among the available contacts.
            var contact = (await attendees.GetAvailableContactsAsync()).Single(x => x.InternalId == 18003);

            await attendees.AddNewAttendingContactAsync(contact);
            await attendees.SaveAsync();

            // A fresh presenter reads the visit again, so the check sees stored data rather than
            // the in-memory visit.
            var reloaded = (CustomerActivity)(await (await new ActivitiesPresenter().GetActivitiesListPresenterAsync(DateTime.Today, DateTime.Today, true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value
                .GetAllActivitiesAsync()).Single(x => x.ActivityInternalId == 18002);
            // Exactly one attendee must come back, and it must be the contact 18003.
            Assert.Equal(new int?[] { 18003 }, (await (await reloaded.GetAttendingContactsPresenterAsync()).GetAttendingContacts()).Select(x => x.InternalId).ToArray());
        }

        [Fact]
        public async Task AVisitIsStartedPausedResumedAndFinishedWithinTheDay()
        {
            // A TRIP_ID range is seeded before the trip is opened below.
            _fixture.Insert("TABID", ("TB_ID", 18000), ("DEV_ID", 1), ("TB_NAME", "TRIP_ID"), ("TB_MINID", 18000), ("TB_ACTUALID", 18000), ("TB_MAXID", 18999));
            var visit = await InsertTodaysVisitAsync(18001);
            var ctx = _fixture.Context;
            // The trip is opened before the visit starts and closed in finally, so later tests do
            // not find it still open.
            Assert.True((await new TripPresenter().StartNewTripAsync()).IsEverythingOk);
            try
            {
                var started = await visit.StartActivityAsync(null);
                // On failure the message lists the identifications of the failed validations.
                Assert.True(started.Result, string.Join(", ", started.FailedValidations.Select(x => x.Identification)));
                // Starting makes this very instance the session's current visit.
                Assert.Same(visit, ctx.CurrentCustomerActivity);
                Assert.Equal(ActivityStatus.InProgress, visit.Status);

                Assert.True((await visit.PauseActivityAsync()).Result);
                // Pausing clears the current visit while the visit stays open for a restart.
                Assert.Null(ctx.CurrentCustomerActivity);

                // A second start resumes the paused visit, and finishing it closes it.
                Assert.True((await visit.StartActivityAsync(null)).Result);
                Assert.True((await visit.FinishActivityAsync()).Result);

                Assert.Null(ctx.CurrentCustomerActivity);
                Assert.Equal(ActivityStatus.Closed, visit.Status);
            }
            finally
            {
                // Runs even when an assertion fails, so the shared session is left with no open
                // trip.
                await new TripPresenter().EndCurrentTripAsync();
            }
        }
    }
}
