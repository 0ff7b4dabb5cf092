/*
 * Tests targets and objectives of the current user. The first test links a territory to the user
 * and checks a target's value, achievement ratio, age and group name. The other tests create a
 * customer with a closed visit on 2026-01-05 through GetVisitObjectivesAsync and insert
 * TaskDefinition rows. They check that setting a status on an objective with no TaskLog entry
 * stores one, and that a future objective with several TaskLog entries is listed once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J37ObjectiveTargetTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J37ObjectiveTargetTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task TargetsOfTheUsersTerritoryAreListedWithTheirAchievement()
        {
            // The territory becomes one of the user's primary territories, so its targets belong
            // to the user.
            _fixture.Insert("Territory", ("TER_ID", 37001), ("TER_NAME", "J37 North"), ("TER_IDPATH", "37001"));
            _fixture.Insert("UserPrimaryTerritoriesView", ("TER_ID", 37001), ("USR_ID", ApplicationLayerFixture.UserId));
            // The Codelist key 37001 matches TAD_Group of the target below, which gives the group
            // its name "J37 Volume".
            _fixture.Insert("Codelist", ("CL_ID", 261), ("CL_KEY", 37001), ("CL_TParam", "J37 Volume"));
            _fixture.Insert("TargetDef", ("TAD_ID", 37001), ("TAD_Subject", "J37 Cases sold"), ("TAD_Group", 37001));
            // The target is 120 with 30 achieved, and was last recalculated two days before today.
            _fixture.Insert("TargetAchievement", ("TAA_ID", 37001), ("TAD_ID", 37001), ("TER_ID", 37001), ("TAA_TARGET", 120), ("TAA_ACHIEVEMENT", 30),
                ("TAA_LASTRECALC", DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss")));
            J46DraftAndPermissionTests.AllowAll(_fixture);

            var target = (await _fixture.Context.CurrentUser.GetTargetsAsync()).Single(x => x.Subject == "J37 Cases sold");

            Assert.Equal(120m, target.TargetValue);
            // 30 / 120 = 0.25, returned as 25.
            Assert.Equal(25m, target.GetActualAchievemntPercentRatio());
            // The last recalculation was two days ago, so two days have passed.
            Assert.Equal(2, target.GetDaysFromLastUpdate());
            Assert.Equal("J37 North", target.Territory.Name);
            var group = (await _fixture.Context.CurrentUser.GetTargetGroupsAsync()).Single(x => x.Targets.Any(t => t.Subject == "J37 Cases sold"));
            Assert.Equal("J37 Volume", group.Name);
        }

        /// <summary>
        /// The objectives page of a closed visit of a new customer (customer, team and visit share the id).
        /// </summary>
        private async Task<Ixritec.ApplicationLayer.Objectives.ObjectivesPresenter> GetVisitObjectivesAsync(int id)
        {
            // The customer and its sales team both get id, and so does the appointment below.
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, id, id);
            _fixture.Insert("Appointment", ("APP_ID", id), ("CUS_ID", id), ("USR_ID", ApplicationLayerFixture.UserId), ("APP_Status", 6),
                ("APP_Start", "2026-01-05 09:00:00"), ("APP_End", "2026-01-05 10:00:00"));
            var day = new DateTime(2026, 1, 5);
            // Lists activities of 2026-01-05 only, with no subordinate or external calendar
            // sources, and picks the one whose id matches the appointment. The cast expects a
            // CustomerActivity.
            var visit = (CustomerActivity)(await (await new ActivitiesPresenter().GetActivitiesListPresenterAsync(day, day, true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value
                .GetAllActivitiesAsync()).Single(x => x.ActivityInternalId == id);
            return await customer.GetObjectivesPresenterAsync(visit);
        }

        private void InsertObjective(int id, int customerId, int? visitId)
        {
            // The sales team id equals the customer id, as GetVisitObjectivesAsync creates them. A
            // null visitId leaves the objective not tied to a visit.
            _fixture.Insert("TaskDefinition", ("TD_ID", id), ("TD_INTTYPE", 4), ("CUS_ID", customerId), ("APP_ID", visitId), ("USR_ID", ApplicationLayerFixture.UserId),
                ("ST_ID", customerId), ("TD_Subject", "J37 objective " + id), ("TD_Priority", 1), ("TD_Flags", 0), ("TD_ValidFrom", "2026-01-05"));
        }

        [Fact]
        public async Task AStatusSetOnAnObjectiveWithNoStatusEntryIsStored()
        {
            // A TL_ID range of 37100–37199 so setting the status can allocate a TaskLog id.
            _fixture.Insert("TABID", ("TB_ID", 37100), ("DEV_ID", 1), ("TB_NAME", "TL_ID"), ("TB_MINID", 37100), ("TB_ACTUALID", 37100), ("TB_MAXID", 37199));
            InsertObjective(37101, 37100, 37100);
            var objectives = (await GetVisitObjectivesAsync(37100)).CurrentObjectivesListPresenter;

            await (await objectives.GetCurrentObjectiveCollectionAsync()).Single().SetStatusToInProgressAsync();

            // No TaskLog row existed for 37101, so the status change must have inserted one, with
            // TL_STATUS "10".
            Assert.Equal("10", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "select TL_STATUS from TaskLog where TD_ID = 37101"));
        }

        [Fact]
        public async Task AFutureObjectiveWithSeveralStatusEntriesIsListedOnce()
        {
            InsertObjective(37201, 37200, null);
            // Two TaskLog entries for the same objective, the first postponed and the second not.
            // They must still yield a single listed objective.
            _fixture.Insert("TaskLog", ("TL_ID", 37201), ("TD_ID", 37201), ("USR_ID", ApplicationLayerFixture.UserId), ("CUS_ID", 37200), ("TL_Postponed", 1), ("TL_Status", 0), ("TL_Datetime", "2026-01-01 10:00:00"));
            _fixture.Insert("TaskLog", ("TL_ID", 37202), ("TD_ID", 37201), ("USR_ID", ApplicationLayerFixture.UserId), ("CUS_ID", 37200), ("TL_Postponed", 0), ("TL_Status", 0), ("TL_Datetime", "2026-01-02 10:00:00"));

            var future = await (await GetVisitObjectivesAsync(37200)).FutureObjectivesListPresenter.GetFutureObjectiveCollectionAsync();

            Assert.Equal(new[] { "J37 objective 37201" }, future.Select(x => x.Description));
        }
    }
}
