using System.IO;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Approvals;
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
