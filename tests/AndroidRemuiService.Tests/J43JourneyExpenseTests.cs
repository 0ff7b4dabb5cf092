using System;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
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
            ModulePermissions.Allow(_fixture, "FE Expenses - Access");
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
    }

    /// <summary>
    /// Gives user 7 module permissions: the role user 7 has (role 1 when it has none) gets an
    /// Allow row per module; then a restart, since 013 caches permissions per session.
    /// </summary>
    internal static class ModulePermissions
    {
        public static void Allow(ApplicationLayerFixture fixture, params string[] modules)
        {
            using (var database = new Database(new SQLiteConnection(fixture.DatabasePath), ApplicationLayerFixture.Key))
            {
                var user = new DbStringParameter("user", ApplicationLayerFixture.UserId.ToString(), false);
                database.ExecuteNonQuery("insert into SecurityRole (SR_ID, SR_Name, SR_SystemRole, SR_SeqNo) select 1, 'Tests', 0, 0 where not exists (select 1 from SecurityRole where SR_ID = 1) and (select SR_ID from User_tab where USR_ID = @user) is null", user);
                database.ExecuteNonQuery("update User_tab set SR_ID = 1 where USR_ID = @user and SR_ID is null", user);
                foreach (var module in modules)
                {
                    database.ExecuteNonQuery("insert into SecurityRolePermission (SR_ID, SRP_ObjectID, SRP_AccessLevel) select User_tab.SR_ID, @module, 'Allow' from User_tab where USR_ID = @user and not exists (select 1 from SecurityRolePermission where SR_ID = User_tab.SR_ID and SRP_ObjectID = @module)",
                        user, new DbStringParameter("module", module, false));
                }
            }
            fixture.Restart();
        }
    }
}
