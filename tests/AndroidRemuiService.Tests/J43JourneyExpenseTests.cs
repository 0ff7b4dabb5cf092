/*
 * Tests expenses and journeys of the current user. Each test seeds rows, grants every module but
 * statistics through J46DraftAndPermissionTests.AllowAll, and restarts the fixture before using
 * any presenter. The first test works on the user's own expense list. The other two reach journeys
 * and a trip's expenses through the journeys presenter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J43JourneyExpenseTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J43JourneyExpenseTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task ASavedExpenseIsListedAndOneWithoutValueIsRefused()
        {
            // The Codelist row supplies the expense type chosen below by its text J43 Fuel; the
            // TABID row gives UC_ID the range 43100 to 43999, and the sales team links the user to
            // team 43001.
            _fixture.Insert("Codelist", ("CL_ID", 320), ("CL_KEY", 43001), ("CL_TParam", "J43 Fuel"));
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 43001), ("TB_NAME", "UC_ID"), ("TB_MINID", 43100), ("TB_ACTUALID", 43100), ("TB_MAXID", 43999));
            _fixture.Insert("SalesTeam", ("ST_ID", 43001), ("ST_NAME", "J43 team"));
            _fixture.Insert("User_TabST", ("ST_ID", 43001), ("USR_ID", ApplicationLayerFixture.UserId), ("UST_SEQNO", 43));
            J46DraftAndPermissionTests.AllowAll(_fixture);
            // AllowAll restarts only when the role changes, so this explicit restart follows the
            // inserts in every case.
            _fixture.Restart();
            var presenter = await _fixture.Context.CurrentUser.GetExpenseListPresenterAsync();
            var type = (await presenter.GetExpenseAvailableTypesAsync()).Single(x => x.Value == "J43 Fuel");

            var expense = await presenter.CreateNewExpenseAsync();
            expense.SetType(type);
            expense.Value = 43.5m;
            expense.Note = "J43 tank";
            await presenter.SaveExpenseAsync(expense);

            var saved = (await presenter.GetExpenseCollectionAsync()).Single(x => x.Note == "J43 tank");
            Assert.Equal(43.5m, saved.Value);
            Assert.Equal("J43 Fuel", (await saved.GetTypeAsync()).Value);

            // An expense with a type but no value fails with EmptyValue, and SaveExpenseAsync
            // throws InvalidOperationException for it instead of storing it.
            var empty = await presenter.CreateNewExpenseAsync();
            empty.SetType(type);
            Assert.Contains((await presenter.ValidateAsync(empty)).FailedValidations, x => x.Identification == Ixritec.ApplicationLayer.Expenses.ExpenseValidationFailure.EmptyValue);
            await Assert.ThrowsAsync<InvalidOperationException>(() => presenter.SaveExpenseAsync(empty));
        }

        /// <summary>
        /// An expense of 60 on a running trip, against a budget of 100 already spent by it, stays
        /// within the budget however often the trip's expense list is opened.
        /// </summary>
        [Fact]
        public async Task ATripsExpenseListOpenedTwiceCountsItsExpenseOnce()
        {
            _fixture.Insert("Car", ("CAR_ID", 43002), ("CAR_LicensePlate", "J43-002"), ("CAR_InitialMileage", 1000), ("CAR_CurrentMileage", 1000));
            // Today's CarBook entry, with a start mileage and no end, is what the journeys
            // presenter reports as the single trip in progress; the 60 of spending on the budget
            // comes from this trip's one UserCosts row and its BudgetSpending row.
            _fixture.Insert("CarBook", ("CB_ID", 43002), ("CAR_ID", 43002), ("USR_ID", ApplicationLayerFixture.UserId), ("CB_Date", DateTime.Today.ToString("yyyy-MM-dd")), ("CB_Type", "Business"), ("CB_MileageAtStart", 1000));
            _fixture.Insert("Budget", ("BUD_ID", 43002), ("BUD_Name", "J43 budget"), ("BUD_AllowOverspending", 1), ("BUD_AllowSecodaryUser", 0));
            _fixture.Insert("BudgetTerritoryAssignment", ("BUD_ID", 43002), ("TER_ID", 43002), ("BTA_TerritoryAmount", 100), ("BTA_TotalSpending", 60), ("BTA_TotalCommitment", 0));
            _fixture.Insert("UserCosts", ("UC_ID", 43002), ("CB_ID", 43002), ("USR_ID", ApplicationLayerFixture.UserId), ("BUD_ID", 43002), ("UC_Cost", 60), ("UC_Date", DateTime.Today.ToString("yyyy-MM-dd")));
            _fixture.Insert("BudgetSpending", ("BS_ID", 43002), ("BUD_ID", 43002), ("TER_ID", 43002), ("UC_ID", 43002), ("BS_Amount", 60));
            J46DraftAndPermissionTests.AllowAll(_fixture);
            _fixture.Restart();
            try
            {
                var trip = (await (await _fixture.Context.CurrentUser.GetJourneysPresenterAsync()).GetDriversLogAsync()).Single(x => x.InProgress);
                // The list is opened once and thrown away before the presenter under test is
                // taken: counting the 60 once gives 60 of 100 and no overspend, while counting it
                // again would give 120 and an overspend of 20.
                await (await trip.GetExpensesAsync()).GetExpenseCollectionAsync();
                var presenter = await trip.GetExpensesAsync();

                var expense = (await presenter.GetExpenseCollectionAsync()).Single();
                await presenter.ValidateAsync(expense);

                Assert.Equal(0m, presenter.BudgetOverSpendValue);
            }
            finally
            {
                // The trip row is deleted even on failure, so later tests on the shared database
                // find no trip in progress.
                JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "DELETE FROM CarBook WHERE CB_ID = 43002");
            }
        }

        /// <summary>
        /// With a car and no drivers log mode set (Free), the driver enters a journey on the
        /// journeys page.
        /// </summary>
        [Fact]
        public async Task ADriverWithACarCreatesAJourney()
        {
            // Only a car is added; with no drivers log mode set, the journeys presenter must allow
            // and create a new journey.
            _fixture.Insert("Car", ("CAR_ID", 43001), ("CAR_LicensePlate", "J43-001"), ("CAR_InitialMileage", 1000), ("CAR_CurrentMileage", 1000));
            J46DraftAndPermissionTests.AllowAll(_fixture);
            _fixture.Restart();
            var presenter = await _fixture.Context.CurrentUser.GetJourneysPresenterAsync();

            Assert.True(await presenter.CanCreateNewJourneyAsync());
            Assert.NotNull(await presenter.CreateNewJourneyAsync());
        }
    }
}
