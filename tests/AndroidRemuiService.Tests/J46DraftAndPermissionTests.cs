/*
 * Provides shared setup for the other job tests and checks suspended objects and role permissions.
 * SetRole inserts two security roles once per run, guarded by the static _rolesInserted, and
 * writes the current user's SR_ID directly into the database. It restarts the fixture only when
 * the role actually changes; AllowAll is its public entry for other test classes.
 * InsertCustomerAsync seeds a sales team, the user's membership, a customer and the customer's
 * team link, then reads the customer back through a new CustomerPresenter.
 */
using System;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.ApplicationLayer.Core.SuspendedObjects;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J46DraftAndPermissionTests
    {
        /// <summary>
        /// The role the job tests give user 7: every module of 016's ModulePermissionCollection allowed
        /// but statistics (with it the start loads every customer for the statistics presenter).
        /// </summary>
        public const int AllowAllRoleId = 46000;
        /// <summary>
        /// This role gets Deny for every module, statistics included.
        /// </summary>
        private const int DenyAllRoleId = 46001;

        /// <summary>
        /// Each name becomes one SecurityRolePermission row for each role; the allow role gets
        /// Allow for all of them but the statistics entry.
        /// </summary>
        private static readonly string[] Modules =
        {
            "FE Order - Access", "FE Compensation - Access", "FE BookingSheet - Access", "FE Planogram - Access",
            "FE Location - Access", "FE Monitoring_ShelfAudit - Access", "FE Receivable_Payment_CashBox - Access",
            "FE OutgoingPayment - Access", "FE TradeAsset - Access", "FE Inventory - Access", "FE Budgets - Access",
            "FE Journeys - Access", "FE Targets - Access", "FE Expenses - Access", "FE Sales folder - Access",
            "FE Statistics - Access", "FE Campaigns - Access", "FE Contracts - Access", "FE Service requests - Access",
            "FE Gamification - Access", "FE Absence - Access"
        };

        private static bool _rolesInserted;

        private readonly ApplicationLayerFixture _fixture;

        public J46DraftAndPermissionTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Gives user 7 the role allowing every module but statistics and restarts, unless it has it already.
        /// </summary>
        public static void AllowAll(ApplicationLayerFixture fixture)
        {
            SetRole(fixture, AllowAllRoleId);
        }

        private static void SetRole(ApplicationLayerFixture fixture, int roleId)
        {
            // The database is opened here with the fixture key and disposed at the end of the
            // using block, before the fixture restarts.
            using (var database = new Database(new SQLiteConnection(fixture.DatabasePath), ApplicationLayerFixture.Key))
            {
                if (!_rolesInserted)
                {
                    foreach (var role in new[] { AllowAllRoleId, DenyAllRoleId })
                    {
                        ApplicationLayerFixture.Insert(database, "SecurityRole", ("SR_ID", role), ("SR_Name", "J46 role " + role), ("SR_SystemRole", 0));
                        foreach (var module in Modules)
                        {
                            ApplicationLayerFixture.Insert(database, "SecurityRolePermission", ("SR_ID", role), ("SRP_ObjectID", module), ("SRP_AccessLevel", role == AllowAllRoleId && module != "FE Statistics - Access" ? "Allow" : "Deny"));
                        }
                    }
                    _rolesInserted = true;
                }
                // SR_ID is compared as text; when the user already holds the role the method
                // returns early and skips both the update and the restart, while a null SR_ID
                // never matches and so gets updated.
                if (database.ExecuteScalar<string>("select SR_ID from User_tab where USR_ID = @usrId", new DbIntParameter("usrId", ApplicationLayerFixture.UserId)) == roleId.ToString())
                {
                    return;
                }
                database.ExecuteNonQuery("update User_tab set SR_ID = @srId where USR_ID = @usrId",
                    new DbIntParameter("srId", roleId), new DbIntParameter("usrId", ApplicationLayerFixture.UserId));
            }
            fixture.Restart();
        }

        /// <summary>
        /// A customer of a sales team of user 7, as the customer list hands it to the UI.
        /// </summary>
        public static async Task<Customer> InsertCustomerAsync(ApplicationLayerFixture fixture, int customerId, int salesTeamId)
        {
            fixture.Insert("SalesTeam", ("ST_ID", salesTeamId), ("ST_Name", "Team " + salesTeamId), ("ST_RealID", "ST" + salesTeamId));
            fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", salesTeamId));
            fixture.Insert("Customer", ("CUS_ID", customerId), ("CUS_INTTYPE", 1), ("CUS_Distrib", 0), ("CUS_Flags", 0), ("CUS_Name", "Customer " + customerId), ("CUS_RealID", "C" + customerId));
            fixture.Insert("CustomerST", ("CUS_ID", customerId), ("ST_ID", salesTeamId));
            // The customer is read back through a fresh CustomerPresenter, so the test gets the
            // object as the customer list hands it out.
            return await GetCustomerAsync(customerId);
        }

        public static async Task<Customer> GetCustomerAsync(int customerId)
        {
            var customers = await new CustomerPresenter().GetAvailableCustomersAsync();
            return await customers.GetCustomerAsync(customerId);
        }

        [Fact]
        public void ASuspendedObjectIsCountedAndOutlivesARestartUntilCleared()
        {
            var suspended = _fixture.Context.SuspendedObjectsPresenter;
            // Clearing first keeps counts left by earlier tests from adding to the two set here.
            suspended.Clear();
            suspended.SetSuspendedNewExpense();
            suspended.SetSuspendedNewExpense();
            Assert.Equal(2, suspended.GetNumberOfSameSuspendedObject());

            // After the restart the type and the count of 2 must still be there; only Clear resets
            // them to None and 0.
            _fixture.Restart();

            suspended = _fixture.Context.SuspendedObjectsPresenter;
            Assert.Equal(SuspendedObjectType.NewExpense, suspended.SuspendedObjectType);
            Assert.Equal(2, suspended.GetNumberOfSameSuspendedObject());
            suspended.Clear();
            Assert.Equal(SuspendedObjectType.None, suspended.SuspendedObjectType);
            Assert.Equal(0, suspended.GetNumberOfSameSuspendedObject());
        }

        [Fact]
        public async Task ModulesFollowTheUsersSecurityRole()
        {
            await InsertCustomerAsync(_fixture, 46100, 46100);
            // Switching to the deny role restarts the fixture, after which the contracts
            // permission is false and opening booking sheets throws InvalidOperationException.
            SetRole(_fixture, DenyAllRoleId);
            try
            {
                var customer = await GetCustomerAsync(46100);
                Assert.False(await _fixture.Context.CurrentUser.Permissions.HasPermissionToViewContractsAsync());
                await Assert.ThrowsAsync<InvalidOperationException>(() => customer.GetBookingSheetsPresenterAsync());
            }
            finally
            {
                // Restoring the allow role in finally keeps the other tests in the shared
                // collection from running under the deny role when an assertion fails.
                AllowAll(_fixture);
            }
            Assert.True(await _fixture.Context.CurrentUser.Permissions.HasPermissionToViewContractsAsync());
            Assert.NotNull(await (await GetCustomerAsync(46100)).GetBookingSheetsPresenterAsync());
        }
    }
}
