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
            _fixture.Insert("Codelist", ("CL_ID", 320), ("CL_KEY", 43001), ("CL_TParam", "J43 Fuel"));
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 43001), ("TB_NAME", "UC_ID"), ("TB_MINID", 43100), ("TB_ACTUALID", 43100), ("TB_MAXID", 43999));
            _fixture.Insert("SalesTeam", ("ST_ID", 43001), ("ST_NAME", "J43 team"));
            _fixture.Insert("User_TabST", ("ST_ID", 43001), ("USR_ID", ApplicationLayerFixture.UserId), ("UST_SEQNO", 43));
            J46DraftAndPermissionTests.AllowAll(_fixture);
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

            var empty = await presenter.CreateNewExpenseAsync();
            empty.SetType(type);
            Assert.Contains((await presenter.ValidateAsync(empty)).FailedValidations, x => x.Identification == Ixritec.ApplicationLayer.Expenses.ExpenseValidationFailure.EmptyValue);
            await Assert.ThrowsAsync<InvalidOperationException>(() => presenter.SaveExpenseAsync(empty));
        }

        /// <summary>
        /// With a car and no drivers log mode set (Free), the driver enters a journey on the
        /// journeys page.
        /// </summary>
        [Fact]
        public async Task ADriverWithACarCreatesAJourney()
        {
            _fixture.Insert("Car", ("CAR_ID", 43001), ("CAR_LicensePlate", "J43-001"), ("CAR_InitialMileage", 1000), ("CAR_CurrentMileage", 1000));
            J46DraftAndPermissionTests.AllowAll(_fixture);
            _fixture.Restart();
            var presenter = await _fixture.Context.CurrentUser.GetJourneysPresenterAsync();

            Assert.True(await presenter.CanCreateNewJourneyAsync());
            Assert.NotNull(await presenter.CreateNewJourneyAsync());
        }
    }
}
