/*
 * Covers the statistics module: expense and outgoing payment statistics read over a date range,
 * and pinning statistic types to dashboard locations, including one defined in configuration. The
 * expense and payment tests switch the user to a role that allows statistics. They restart the
 * fixture and only then ask for the statistics presenter. They restore permissions through
 * J46DraftAndPermissionTests.AllowAll in a finally block, so later tests in the shared collection
 * run without the statistics role even if an assertion fails. Pins are made through the context's
 * StatisticTypePresenter and are expected to survive ResetStatisticTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.ApplicationLayer.Statistics;
using Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J40StatisticsTests
    {
        /// <summary>
        /// Id of the security role inserted by UseStatisticsRole and assigned to the user.
        /// </summary>
        private const int StatisticsRoleId = 40000;

        private readonly ApplicationLayerFixture _fixture;

        public J40StatisticsTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Static because xUnit creates a new instance of the class for each test; the role rows
        /// are inserted once, while the user's role is set again on every call.
        /// </summary>
        private static bool _statisticsRoleInserted;

        /// <summary>
        /// The statistics module allowed (the tests' usual role denies it): user 7 gets a role of its own.
        /// </summary>
        private void UseStatisticsRole()
        {
            if (!_statisticsRoleInserted)
            {
                _fixture.Insert("SecurityRole", ("SR_ID", StatisticsRoleId), ("SR_Name", "J40 statistics"), ("SR_SystemRole", 0));
                _fixture.Insert("SecurityRolePermission", ("SR_ID", StatisticsRoleId), ("SRP_ObjectID", "FE Statistics - Access"), ("SRP_AccessLevel", "Allow"));
                _statisticsRoleInserted = true;
            }
            // The role is assigned with a direct parameterised update through a database opened on
            // the fixture's file with its key.
            using (var database = new Database(new SQLiteConnection(_fixture.DatabasePath), ApplicationLayerFixture.Key))
            {
                database.ExecuteNonQuery("update User_tab set SR_ID = @srId where USR_ID = @usrId",
                    new DbIntParameter("srId", StatisticsRoleId), new DbIntParameter("usrId", ApplicationLayerFixture.UserId));
            }
        }

        private void InsertExpense(int id, string date, decimal value)
        {
            _fixture.Insert("UserCosts", ("UC_ID", id), ("USR_ID", ApplicationLayerFixture.UserId), ("UC_Date", date), ("UC_Cost", value), ("UC_Note", "J40"));
        }

        [Fact]
        public async Task ExpenseStatisticsSumTheExpensesOfThePeriodPerDay()
        {
            // Three expenses fall inside the range and add up to 10 + 7.5 + 2.5 = 20.
            InsertExpense(40001, "2020-03-01 09:00:00", 10m);
            InsertExpense(40002, "2020-03-02 16:00:00", 7.5m);
            InsertExpense(40003, "2020-03-02 08:00:00", 2.5m);
            // Falls a month after the range, so it must be left out of the total.
            InsertExpense(40004, "2020-04-01 08:00:00", 99m);
            UseStatisticsRole();
            try
            {
                _fixture.Restart();
                var statistics = await _fixture.Context.CurrentUser.GetStatisticsPresenterAsync();
                statistics.SetStatisticsFilters(new DateRangeStatisticsDataRestriction(new DateTime(2020, 3, 1), new DateTime(2020, 3, 31)), null);

                var expenses = await statistics.GetExpenseDataPresenterAsync();

                Assert.Equal(20m, expenses.TotalValue);
                // Sorted by day because the order of the days is not otherwise relied on.
                var days = (await expenses.GetExpenseStatisticsAsync()).OrderBy(x => x.Day).ToList();
                Assert.Equal(new[] { new DateTime(2020, 3, 1), new DateTime(2020, 3, 2) }, days.Select(x => x.Day));
                // The second day lists the 08:00 expense of 2.5 before the 16:00 expense of 7.5,
                // which is the reverse of the order they were inserted in.
                Assert.Equal(new[] { 2.5m, 7.5m }, days[1].Statistic.Select(x => x.Value.Value));
            }
            finally
            {
                J46DraftAndPermissionTests.AllowAll(_fixture);
            }
        }

        [Fact]
        public async Task APaymentWhoseMethodHasAGroupIsSummedInItAfterTheGroupsAreFull()
        {
            await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 40200, 40200);
            foreach (var type in new[] { 40201, 40202, 40203 })
            {
                _fixture.Insert("PaymentType", ("PMTT_ID", type), ("PMTT_Name", "J40 type " + type), ("PMTT_MinValue", 0), ("PMTT_MandatorySignature", "Optional"));
            }
            // Listed newest first: types 40201, 40202, 40203, then 40201 again.
            var payments = new[] { (40201, 10m), (40202, 20m), (40203, 5m), (40201, 30m) };
            // The creation day is 9 minus i, so i = 0 gives day 9 and i = 3 gives day 6, and the
            // array order is newest first.
            for (int i = 0; i < payments.Length; i++)
            {
                _fixture.Insert("Payment", ("PMT_ID", 40201 + i), ("CUS_ID", 40200), ("ST_ID", 40200), ("PMTT_ID", payments[i].Item1), ("PMT_Creator", ApplicationLayerFixture.UserId),
                    ("PMT_PaymentNumber", "J40-" + i), ("PMT_DateCreated", "2019-06-0" + (9 - i) + " 09:00:00"));
                // Each payment has one item carrying its whole value.
                _fixture.Insert("PaymentItemORD", ("PMT_ID", 40201 + i), ("PMTI_ID", 1), ("PMTI_Value", payments[i].Item2));
            }
            UseStatisticsRole();
            try
            {
                _fixture.Restart();
                var statistics = await _fixture.Context.CurrentUser.GetStatisticsPresenterAsync();
                statistics.SetStatisticsFilters(new DateRangeStatisticsDataRestriction(new DateTime(2019, 6, 1), new DateTime(2019, 6, 30)), null);

                // Groups of at most three are asked for.
                var groups = (await (await statistics.GetOutgoingPaymentDataPresenterAsync()).GetGroupedOugotingPaymentSumAsync(3)).ToList();

                // Type 40201 gets 10 + 30 = 40, type 40202 gets 20, and the third slot gets 5 from
                // type 40203 but no payment method type; the last payment, of type 40201, still
                // joins its existing group after all three slots are taken.
                Assert.Equal(new[] { 40m, 20m, 5m }, groups.Select(x => x.Sum));
                Assert.Equal("J40 type 40201", groups[0].PaymentMethodType.Name);
                Assert.Null(groups[2].PaymentMethodType);
            }
            finally
            {
                J46DraftAndPermissionTests.AllowAll(_fixture);
            }
        }

        [Fact]
        public void StatisticsArePinnedToALocationListedAndUnpinned()
        {
            // The presenter belongs to the shared context, so its pins stay in place for later
            // tests unless they are unpinned.
            var presenter = _fixture.Context.StatisticTypePresenter;
            var pinned = new List<PinnedEventArgs>();
            PinnedEventArgs unpinned = null;
            presenter.StatisticTypePinned += (sender, e) => pinned.Add(e);
            presenter.StatisticTypeUnpinned += (sender, e) => unpinned = e;
            var numberOfOrders = presenter.GetStatisticTypes().Single(x => x.Type == StatisticType.NumberOfOrders);
            var salesTrend = presenter.GetStatisticTypes().Single(x => x.Type == StatisticType.SalesTrend);

            presenter.PinStatisticType(numberOfOrders, PinnedLocation.ActivityDashboard);
            presenter.PinStatisticType(salesTrend, PinnedLocation.ActivityDashboard);
            // Pinning the same type to the same location again adds no second entry and raises no
            // second StatisticTypePinned event.
            presenter.PinStatisticType(numberOfOrders, PinnedLocation.ActivityDashboard);
            // The pins are expected to come back in pinning order after the types are reset.
            presenter.ResetStatisticTypes();

            Assert.Equal(new[] { StatisticType.NumberOfOrders, StatisticType.SalesTrend }, presenter.GetPinnedStatisticTypes(PinnedLocation.ActivityDashboard).Select(x => x.Type));
            Assert.Equal(new[] { PinnedLocation.ActivityDashboard, PinnedLocation.ActivityDashboard }, pinned.Select(x => x.Location));
            // Pins are kept per location, so MainDashboard has none.
            Assert.Empty(presenter.GetPinnedStatisticTypes(PinnedLocation.MainDashboard));
            presenter.UnpinStatisticType(numberOfOrders, PinnedLocation.ActivityDashboard);
            Assert.Equal(StatisticType.NumberOfOrders, unpinned.Statistic.Type);
            Assert.Equal(new[] { StatisticType.SalesTrend }, presenter.GetPinnedStatisticTypes(PinnedLocation.ActivityDashboard).Select(x => x.Type));
        }

        [Fact]
        public void StatisticsOfTheConfigurationAreListedPinnedAndRestoredByTheirId()
        {
            // A customization config that defines one statistic with its id, label and parameter.
            _fixture.Insert("Config", ("CFG_ID", 40100), ("CFG_Name", "StatisticsData"), ("CFG_Kind", "Customization"),
                ("CFG_DATASD", "<Customization><Statistic Id=\"J40Shelf\" Label=\"J40 Shelf\" Parameter=\"Q40\" /></Customization>"));
            var presenter = _fixture.Context.StatisticTypePresenter;
            // The inserted statistic is expected to be the only ConfigurationBuildIn type listed.
            var shelf = (ConfigurationBuildInStatistic)presenter.GetStatisticTypes().Single(x => x.Type == StatisticType.ConfigurationBuildIn);
            Assert.Equal("Q40", shelf.Parameter);

            presenter.PinStatisticType(shelf, PinnedLocation.DayEndSummary);
            presenter.ResetStatisticTypes();
            // After the reset the pinned statistic is restored from its configuration id, which
            // appears as Key.
            var restored = (ConfigurationBuildInStatistic)presenter.GetPinnedStatisticTypes(PinnedLocation.DayEndSummary).Single();

            Assert.Equal("J40Shelf", restored.Key);
            Assert.Equal("J40 Shelf", restored.Label);
            presenter.UnpinStatisticType(restored, PinnedLocation.DayEndSummary);
            Assert.Empty(presenter.GetPinnedStatisticTypes(PinnedLocation.DayEndSummary));
        }
    }
}
