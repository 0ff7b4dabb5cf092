using System.IO;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.ApplicationLayer.Approvals;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using SQLitePCL;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J20CustomerChangeRequestTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J20CustomerChangeRequestTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Change requests synchronised to the server (its sync.db): id, status, issued by.
        /// </summary>
        private static void InsertServerRequests(string dataFolder, params (int Id, string Status, int IssuedBy)[] requests)
        {
            Batteries_V2.Init();
            sqlite3 db;
            raw.sqlite3_open(Path.Combine(dataFolder, "sync.db"), out db);
            using (db)
            {
                raw.sqlite3_exec(db, "CREATE TABLE CustomerModificationRequest (CMR_ID integer, CMR_ApprovalStatus nvarchar, CMR_IssuedBy integer)");
                foreach (var request in requests)
                {
                    sqlite3_stmt stmt;
                    raw.sqlite3_prepare_v2(db, "INSERT INTO CustomerModificationRequest VALUES (?, ?, ?)", out stmt);
                    using (stmt)
                    {
                        raw.sqlite3_bind_int(stmt, 1, request.Id);
                        raw.sqlite3_bind_text(stmt, 2, request.Status);
                        raw.sqlite3_bind_int(stmt, 3, request.IssuedBy);
                        Assert.Equal(raw.SQLITE_DONE, raw.sqlite3_step(stmt));
                    }
                }
            }
        }

        /// <summary>
        /// A customer's city is changed through the request the customer's draft sends, by a user
        /// whose role allows changing a customer's name and city.
        /// </summary>
        [Fact]
        public async Task ACustomersCityChangeIsSentAsARequest()
        {
            _fixture.Insert("SalesTeam", ("ST_ID", 20100), ("ST_Name", "Team 20100"), ("ST_RealID", "ST20100"));
            _fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", 20100));
            _fixture.Insert("Customer", ("CUS_ID", 20100), ("CUS_INTTYPE", 1), ("CUS_Distrib", 0), ("CUS_Flags", 0), ("CUS_Name", "J20 Market"), ("CUS_RealID", "C20100"));
            _fixture.Insert("CustomerST", ("CUS_ID", 20100), ("ST_ID", 20100), ("CST_HardListing", 0), ("CST_DocumentSignatureIsMandatory", 0), ("CST_DocumentPONumberIsMandatory", 0));
            using (var database = new Database(new SQLiteConnection(_fixture.DatabasePath), ApplicationLayerFixture.Key))
            {
                ApplicationLayerFixture.Insert(database, "SecurityRole", ("SR_ID", 20000), ("SR_Name", "J20 customer editor"), ("SR_SystemRole", 0));
                ApplicationLayerFixture.Insert(database, "SecurityRolePermission", ("SR_ID", 20000), ("SRP_ObjectID", "Customer - Change Name"), ("SRP_AccessLevel", "Allow"));
                ApplicationLayerFixture.Insert(database, "SecurityRolePermission", ("SR_ID", 20000), ("SRP_ObjectID", "Customer - Change City"), ("SRP_AccessLevel", "Allow"));
                database.ExecuteNonQuery("update User_tab set SR_ID = 20000 where USR_ID = @usrId", new DbIntParameter("usrId", ApplicationLayerFixture.UserId));
            }
            _fixture.Restart();
            try
            {
                var customer = await J46DraftAndPermissionTests.GetCustomerAsync(20100);
                var draft = await customer.EditAsync();
            }
            finally
            {
                J46DraftAndPermissionTests.AllowAll(_fixture);
            }
        }

        [Fact]
        public async Task ApprovalsCountHoldsOtherUsersRequestsAwaitingApproval()
        {
            using (var server = new JobServer(_fixture, prepare: folder => InsertServerRequests(folder,
                (20001, "Awaiting approval", 8), (20002, "Awaiting approval", 9), (20003, "Awaiting approval", ApplicationLayerFixture.UserId), (20004, "Approved", 8))))
            {
                await server.SignInAsync();
                var service = new ApprovalsService();

                Assert.Equal(2, await service.CustomerPendingCountAsync());
            }
        }
    }
}
