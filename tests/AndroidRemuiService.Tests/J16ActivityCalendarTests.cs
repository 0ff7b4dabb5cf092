/*
 * Checks the activity calendar of the running service through ActivitiesPresenter. It lists a
 * day's visits, copies them to another day, plans and takes over visits in a subordinate's
 * calendar, edits type, purpose and priority, and shows events from the device's calendar. Each
 * test first plants synchronized rows through the fixture, often on a day weeks ahead, and then
 * reads them back through the presenters. Some tests also read them straight from the database
 * with JobServer.Scalar. Rows stay in the shared database after a test, so a test that needs a
 * unique result removes or avoids what would break another test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.RouteTemplates;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J16ActivityCalendarTests
    {
        /// <summary>
        /// This is the collection fixture, so the database and session persist across every test
        /// class of the collection.
        /// </summary>
        private readonly ApplicationLayerFixture _fixture;

        public J16ActivityCalendarTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// This is the text form the tests store in APP_Start and APP_End: local time with its
        /// offset, such as "+01:00" appended after the seconds.
        /// </summary>
        private static string Stored(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A customer of the user's sales team with a scheduled visit, as synchronized.
        /// </summary>
        private void InsertVisit(int id, DateTime start)
        {
            // The same id keys the team, the customer and the appointment. The user joins the team
            // through User_TabST and the customer belongs to it through CustomerST, and that chain
            // is what puts the visit on the user's list.
            _fixture.Insert("SalesTeam", ("ST_ID", id), ("ST_Name", "Team " + id), ("ST_RealID", "ST" + id));
            _fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", id));
            _fixture.Insert("Customer", ("CUS_ID", id), ("CUS_INTTYPE", 1), ("CUS_Name", "J16 Shop " + id), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("CustomerST", ("CUS_ID", id), ("ST_ID", id));
            _fixture.Insert("Appointment", ("APP_ID", id), ("USR_ID", ApplicationLayerFixture.UserId), ("CUS_ID", id), ("APP_Start", Stored(start)), ("APP_End", Stored(start.AddHours(1))),
                ("APP_Status", 1), ("APP_Priority", 1), ("APP_Flags", 0));
        }

        [Fact]
        public async Task ASubordinatesSharedCalendarIsPlannedAndReadThroughThePlanningService()
        {
            // The plan below looks only at this single day, so reading back exactly one visit
            // depends on nothing else being planned for the subordinate on it.
            var day = DateTime.Today.AddDays(41);
            _fixture.Insert("User_tab", ("USR_ID", 16008), ("Active", 1), ("USR_FirstName", "Petr"), ("USR_LastName", "Sub"));
            _fixture.Insert("Territory", ("TER_ID", 16001), ("TER_IDPath", "16001/"), ("TER_Name", "J16 region"));
            // The area's TER_IDPath lies under the region's, so user 16008, whose primary
            // territory is the area, sits below the current user, whose primary territory is the
            // region.
            _fixture.Insert("Territory", ("TER_ID", 16002), ("TER_IDPath", "16001/16002/"), ("TER_Name", "J16 area"), ("TER_Super_ID", 16001));
            _fixture.Insert("UserPrimaryTerritoriesView", ("USR_ID", ApplicationLayerFixture.UserId), ("TER_ID", 16001));
            _fixture.Insert("UserPrimaryTerritoriesView", ("USR_ID", 16008), ("TER_ID", 16002));
            _fixture.Insert("Customer", ("CUS_ID", 16002), ("CUS_INTTYPE", 1), ("CUS_Name", "J16 Shared Shop"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("CustomerST", ("CUS_ID", 16002), ("ST_ID", 16002));
            // The customer object is fetched before JobServer is created, and is later passed to
            // AddCustomerActivityAsync for the subordinate.
            var customer = await (await new CustomerPresenter().GetAvailableCustomersAsync()).GetCustomerAsync(16002);
            using (var server = new JobServer(_fixture))
            {
                await server.SignInAsync();
                var presenter = new ActivitiesPresenter();
                // Single fails if any other subordinate is found, which is why the take-over test
                // removes its territory rows when it finishes.
                var subordinate = (await presenter.GetSubordinatesOfCurrentlySignedUserAsync()).Single();
                Assert.Equal(16008, subordinate.UserInternalId);
                var list = await presenter.GetActivitiesListPresenterAsync(day, day, false, new[] { subordinate }, new ActivityExternalCalendarSource[0]);
                Assert.Equal(RequestActivityServiceResultType.Successful, list.Type);

                // The visit runs from 10:00 to 11:00 on the day and is planned for the subordinate
                // rather than for the signed-in user.
                var added = await list.Value.AddCustomerActivityAsync(customer, null, day.AddHours(10), day.AddHours(11), subordinate);

                Assert.Equal(RequestActivityServiceResultType.Successful, added.Type);
                var read = await presenter.GetActivitiesListPresenterAsync(day, day, false, new[] { subordinate }, new ActivityExternalCalendarSource[0]);
                // A second list presenter is created so the visit is read back anew rather than
                // from the list that added it, and its id and start must match what the add
                // returned.
                var visit = Assert.IsType<CustomerActivity>((await read.Value.GetAllActivitiesAsync()).Single());
                Assert.Equal(added.Value.ActivityInternalId, visit.ActivityInternalId);
                Assert.Equal(day.AddHours(10), visit.Start);
            }
        }

        [Fact]
        public async Task AVisitOfTheSharedCalendarTakenOverByTheUserIsSavedWithItsNote()
        {
            var day = DateTime.Today.AddDays(43);
            _fixture.Insert("User_tab", ("USR_ID", 16009), ("Active", 1), ("USR_FirstName", "Pavel"), ("USR_LastName", "Sub"));
            _fixture.Insert("Territory", ("TER_ID", 16003), ("TER_IDPath", "16003/"), ("TER_Name", "J16 west"));
            _fixture.Insert("Territory", ("TER_ID", 16004), ("TER_IDPath", "16003/16004/"), ("TER_Name", "J16 town"), ("TER_Super_ID", 16003));
            _fixture.Insert("UserPrimaryTerritoriesView", ("USR_ID", ApplicationLayerFixture.UserId), ("TER_ID", 16003));
            _fixture.Insert("UserPrimaryTerritoriesView", ("USR_ID", 16009), ("TER_ID", 16004));
            // This gives the device the APP_ID values 16400 to 16499 for the appointments it
            // creates.
            _fixture.Insert("TABID", ("TB_ID", 16004), ("DEV_ID", 1), ("TB_NAME", "APP_ID"), ("TB_MINID", 16400), ("TB_ACTUALID", 16400), ("TB_MAXID", 16499));
            _fixture.Insert("Customer", ("CUS_ID", 16004), ("CUS_INTTYPE", 1), ("CUS_Name", "J16 Taken Shop"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("CustomerST", ("CUS_ID", 16004), ("ST_ID", 16004));
            var customer = await (await new CustomerPresenter().GetAvailableCustomersAsync()).GetCustomerAsync(16004);
            try
            {
                using (var server = new JobServer(_fixture))
                {
                    await server.SignInAsync();
                    var presenter = new ActivitiesPresenter();
                    // The filter picks user 16009, because user 16008 from the other subordinate
                    // test may still be present.
                    var subordinate = (await presenter.GetSubordinatesOfCurrentlySignedUserAsync()).Single(x => x.UserInternalId == 16009);
                    var list = (await presenter.GetActivitiesListPresenterAsync(day, day, false, new[] { subordinate }, new ActivityExternalCalendarSource[0])).Value;
                    var visit = (await list.AddCustomerActivityAsync(customer, null, day.AddHours(10), day.AddHours(11), subordinate)).Value;

                    var data = await visit.GetEditableActivityDataAsync();
                    // Setting User to the signed-in user moves the visit from the subordinate to
                    // the user, and the note is saved in the same call.
                    data.User = _fixture.Context.CurrentUser;
                    data.Note = "Bring the samples";
                    Assert.Equal(RequestActivityServiceResultType.Successful, await visit.SaveEditableActivityDataAsync(data));

                    // The query is filtered by the user's own USR_ID, so a note found here proves
                    // the row now belongs to the user.
                    Assert.Equal("Bring the samples", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key,
                        "SELECT app_note FROM Appointment WHERE CUS_ID = 16004 AND USR_ID = " + ApplicationLayerFixture.UserId));
                }
            }
            finally
            {
                // The other subordinate test expects one subordinate.
                JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "DELETE FROM UserPrimaryTerritoriesView WHERE TER_ID IN (16003, 16004)");
            }
        }

        [Fact]
        public async Task ADayOfTheCalendarListsItsVisitAndCopiesItToAnotherDay()
        {
            // The visit is at 09:00 on the day, and the copy is expected at 09:00 on the next day.
            var day = DateTime.Today.AddDays(40);
            InsertVisit(16001, day.AddHours(9));
            // This gives the device the APP_ID values 16100 to 16999, from which the copied visit
            // gets its id.
            _fixture.Insert("TABID", ("TB_ID", 16000), ("DEV_ID", 1), ("TB_NAME", "APP_ID"), ("TB_MINID", 16100), ("TB_ACTUALID", 16100), ("TB_MAXID", 16999));
            var presenter = new ActivitiesPresenter();

            var list = (await presenter.GetActivitiesListPresenterAsync(day, day, true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value;
            Assert.Equal(new int?[] { 16001 }, (await list.GetAllActivitiesAsync()).Select(x => x.ActivityInternalId).ToArray());

            // All activity type groups are copied from the day to the next day for the signed-in
            // user.
            await presenter.GetCopyActivitiesPresenter(day, day.AddDays(1), _fixture.Context.CurrentUser).CopyAsync(ActivityTypeGroup.All);

            var next = (await presenter.GetActivitiesListPresenterAsync(day.AddDays(1), day.AddDays(1), true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value;
            var copy = Assert.IsType<CustomerActivity>((await next.GetAllActivitiesAsync()).Single());
            Assert.Equal(day.AddDays(1).AddHours(9), copy.Start);
            // The copy keeps the original's customer, 16001.
            Assert.Equal(16001, (await copy.GetCustomerAsync()).CustomerInternalId);
        }

        [Fact]
        public async Task TheTypePurposeAndPriorityOfTheUsersOwnVisitAreChangedAndSaved()
        {
            var day = DateTime.Today.AddDays(46);
            InsertVisit(16010, day.AddHours(9));
            // The two CL_ID 106 rows are tied to team 16010 through CodelistST, and the new type
            // 16011 is later picked from them.
            _fixture.Insert("Codelist", ("CL_ID", 106), ("CL_KEY", 16010), ("CL_TParam", "J16 visit"), ("CL_SeqNo", 1), ("CL_Flags", 0));
            _fixture.Insert("Codelist", ("CL_ID", 106), ("CL_KEY", 16011), ("CL_TParam", "J16 call"), ("CL_SeqNo", 2), ("CL_Flags", 0));
            _fixture.Insert("CodelistST", ("CL_ID", 106), ("CL_KEY", 16010), ("ST_ID", 16010));
            _fixture.Insert("CodelistST", ("CL_ID", 106), ("CL_KEY", 16011), ("ST_ID", 16010));
            // This CL_ID 109 row is the value picked as the purpose.
            _fixture.Insert("Codelist", ("CL_ID", 109), ("CL_KEY", 16012), ("CL_TParam", "J16 listing"), ("CL_SeqNo", 1), ("CL_Flags", 0));
            // InsertVisit sets no APP_Type, so the visit is given type 16010 directly in the table
            // to start from.
            JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "UPDATE Appointment SET APP_Type = 16010 WHERE APP_ID = 16010");
            var presenter = new ActivitiesPresenter();
            var list = (await presenter.GetActivitiesListPresenterAsync(day, day, true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value;
            var visit = Assert.IsType<CustomerActivity>((await list.GetAllActivitiesAsync()).Single());

            var data = await visit.GetEditableActivityDataAsync();
            // The types offered depend on the user and the visit's customer, and 16011 must be
            // among them.
            data.Type = (await presenter.GetAvailableTypesForUserAndCustomerAsync(_fixture.Context.CurrentUser, await visit.GetCustomerAsync())).Single(x => x.CodelistItemInternalId == 16011);
            data.Purpose = (await presenter.GetPurposePossibleValuesAsync()).Single(x => x.CodelistItemInternalId == 16012);
            data.Priority = ActivityPriority.High;
            Assert.Equal(RequestActivityServiceResultType.Successful, await visit.SaveEditableActivityDataAsync(data));

            Assert.Equal("16011", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "SELECT APP_Type FROM Appointment WHERE APP_ID = 16010"));
            // Joining the two columns with '|' lets one query check both; the assertion expects
            // APP_Priority to read 9 once High has been chosen.
            Assert.Equal("16012|9", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "SELECT APP_Purpose || '|' || APP_Priority FROM Appointment WHERE APP_ID = 16010"));
        }

        [Fact]
        public async Task AVisitAtACustomerOfAnotherSalesTeamIsNotListed()
        {
            var day = DateTime.Today.AddDays(44);
            InsertVisit(16005, day.AddHours(9));
            // Customer 16006 belongs to team 16006, which the user never joins, so its appointment
            // on the same day must stay off the list.
            _fixture.Insert("Customer", ("CUS_ID", 16006), ("CUS_INTTYPE", 1), ("CUS_Name", "J16 Foreign Shop"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("CustomerST", ("CUS_ID", 16006), ("ST_ID", 16006));
            _fixture.Insert("Appointment", ("APP_ID", 16006), ("USR_ID", ApplicationLayerFixture.UserId), ("CUS_ID", 16006), ("APP_Start", Stored(day.AddHours(11))), ("APP_End", Stored(day.AddHours(12))),
                ("APP_Status", 1), ("APP_Priority", 1), ("APP_Flags", 0));

            var list = (await new ActivitiesPresenter().GetActivitiesListPresenterAsync(day, day, true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value;

            // The user's own appointment at the foreign customer is filtered out, and only visit
            // 16005 remains.
            Assert.Equal(new int?[] { 16005 }, (await list.GetAllActivitiesAsync()).Select(x => x.ActivityInternalId).ToArray());
        }

        [Fact]
        public async Task TheFrontendVersionSetThroughTheActivityUserIsStoredOnItsDevice()
        {
            // The activity user is built around the business-layer user of the current session.
            var user = new Ixritec.ApplicationLayer.Activities.ExternalActivitySupport.BlWrapperUser(_fixture.Context.CurrentUser.BlUser);

            // SetFrontendVersion runs as a job on CustomTaskScheduler, and the test awaits that
            // job before reading the table.
            await Ixritec.ApplicationLayer.Core.AyncSupport.CustomTaskScheduler.Schedule(() => user.SetFrontendVersion("16.4.2"));

            // The fixture created exactly one Devices row for the user (DEV_ID 1), so the scalar
            // reads that device.
            Assert.Equal("16.4.2", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key,
                "SELECT DEV_FEVersion FROM Devices WHERE USR_ID = " + ApplicationLayerFixture.UserId));
        }

        [Fact]
        public async Task AnEventOfTheDevicesCalendarShowsInItsDay()
        {
            var day = DateTime.Today.AddDays(42);
            // The calendars.json and events.json files placed here are the device calendar's
            // tables that the presenter reads.
            var folder = Directory.CreateDirectory(Path.Combine(Application.RootFolder, "calendar")).FullName;
            File.WriteAllText(Path.Combine(folder, "calendars.json"), "[{\"_id\": 3, \"calendar_displayName\": \"Work\", \"account_name\": \"jana@example.com\"}]");
            // dtstart and dtend are Unix milliseconds of 14:00 and 15:00 local time on the day,
            // and calendar_id 3 ties the event to the one calendar listed.
            File.WriteAllText(Path.Combine(folder, "events.json"), "[{\"_id\": 9, \"calendar_id\": 3, \"title\": \"Trade fair\", \"eventLocation\": \"Hall B\", \"allDay\": 0, "
                + "\"dtstart\": " + new DateTimeOffset(day.AddHours(14)).ToUnixTimeMilliseconds() + ", \"dtend\": " + new DateTimeOffset(day.AddHours(15)).ToUnixTimeMilliseconds() + "}]");
            var presenter = new ActivitiesPresenter();

            // Exactly one external calendar is expected, the one written to calendars.json.
            var calendar = (await presenter.GetAvailableExternalCalendarsAsync()).Single();
            var list = (await presenter.GetActivitiesListPresenterAsync(day, day, false, new ActivitySubordinateSource[0], new[] { calendar })).Value;

            var fair = Assert.IsType<NonCustomerActivity>((await list.GetAllActivitiesAsync()).Single());
            // The calendar name, title, location and start are all compared at once as one tuple.
            Assert.Equal(("Work", "Trade fair", "Hall B", day.AddHours(14)), (calendar.Name, fair.Description, fair.Location, fair.Start));
        }
    }
}
