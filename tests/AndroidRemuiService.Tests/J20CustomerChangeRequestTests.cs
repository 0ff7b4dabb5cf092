/*
 * Covers customer change requests: editing a customer under a narrowed role, and counting requests
 * that await approval on the server. InsertServerRequests writes rows straight into the sync.db
 * file in a job server's data folder through raw SQLite calls. The editing test sets up a security
 * role that allows name and city changes, id ranges for the new rows, and a system form for change
 * requests, and then restarts the fixture before editing. Its finally block restores the
 * permissions with AllowAll.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.ApplicationLayer.Approvals;
using Ixritec.ApplicationLayer.Customers;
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
            // Init sets up the SQLite provider and must run before any raw call.
            Batteries_V2.Init();
            sqlite3 db;
            raw.sqlite3_open(Path.Combine(dataFolder, "sync.db"), out db);
            using (db)
            {
                // The table's three columns match the tuple fields bound below: id, status text
                // and issuing user.
                raw.sqlite3_exec(db, "CREATE TABLE CustomerModificationRequest (CMR_ID integer, CMR_ApprovalStatus nvarchar, CMR_IssuedBy integer)");
                foreach (var request in requests)
                {
                    sqlite3_stmt stmt;
                    // Each request gets its own prepared statement, disposed after a single step;
                    // SQLITE_DONE confirms that the row was inserted.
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
        /// A user whose role allows changing a customer's name and city edits the customer: the
        /// draft with the new city is refused without a name, saved (with the system form's
        /// answer) and sent as the request.
        /// </summary>
        [Fact]
        public async Task ACustomersCityChangeIsSavedAndSentAsARequest()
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
                // The user's role is switched to the new role, which carries the two permissions
                // inserted above.
                database.ExecuteNonQuery("update User_tab set SR_ID = 20000 where USR_ID = @usrId", new DbIntParameter("usrId", ApplicationLayerFixture.UserId));
            }
            // Reserves ids 20100 to 20199 for the CMR_ID, CUSA_ID and FA_ID rows written when the
            // request is saved.
            _fixture.Insert("TABID", ("TB_ID", 20100), ("DEV_ID", 1), ("TB_NAME", "CMR_ID"), ("TB_MINID", 20100), ("TB_ACTUALID", 20100), ("TB_MAXID", 20199));
            _fixture.Insert("TABID", ("TB_ID", 20101), ("DEV_ID", 1), ("TB_NAME", "CUSA_ID"), ("TB_MINID", 20100), ("TB_ACTUALID", 20100), ("TB_MAXID", 20199));
            _fixture.Insert("TABID", ("TB_ID", 20102), ("DEV_ID", 1), ("TB_NAME", "FA_ID"), ("TB_MINID", 20100), ("TB_ACTUALID", 20100), ("TB_MAXID", 20199));
            // FRM_AvailableAt ties the form to change requests; the form is active, enabled, not
            // mandatory and needs no signature.
            _fixture.Insert("Form", ("FRM_ID", 20100), ("FRM_RealID", "F20100"), ("FRM_Name", "J20 change request"), ("FRM_AvailableAt", "CusModificationRequest"), ("FRM_ActiveSystemForm", 1), ("FRM_HiddenInList", 0),
                ("FRM_Enabled", 1), ("FRM_Mandatory", 0), ("FRM_SignatureRequired", 0), ("FRM_AllowUseHistoricalAnswer", 0), ("FRM_AllowCopyHistoricalAnswer", 0), ("FRM_Placed", "2026-01-01"));
            _fixture.Restart();
            try
            {
                var customer = await J46DraftAndPermissionTests.GetCustomerAsync(20100);
                var draft = await customer.EditAsync();
                draft.City.Value = "Brno";
                // With the name emptied, validation must report it missing and the final save must
                // throw; the plain save is tried only after the name is restored.
                draft.Name.Value = "";
                Assert.Contains(CustomerModificationRequestDraftValidationError.NameIsMissing, (await draft.ValidateAsync()).FailedValidations);
                await Assert.ThrowsAsync<InvalidOperationException>(() => draft.SaveAsFinalAsync());

                draft.Name.Value = "J20 Market";
                await draft.SaveAsync();
                // A plain save stores the request with the status Draft; SaveAsFinalAsync then
                // turns that draft into the request that is sent.
                Assert.Equal("Draft", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "select CMR_ApprovalStatus from CustomerModificationRequest where CMR_ModifiedCustomer = 20100"));
                var request = await draft.SaveAsFinalAsync();
                // The request is expected to need no approval, yet it still leaves the customer
                // with a pending modification request.
                Assert.Equal(CustomerApprovalStatus.ApprovalNotNeeded, request.ApprovalStatus);
                Assert.True(await customer.HasPendingModificationRequest());
                Assert.Equal("Brno", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key,
                    "select CMRD_NewValue from CustomerModificationRequestData join CustomerModificationRequest using (CMR_ID) where CMR_ModifiedCustomer = 20100 and CMRD_FieldID = 'CUS_City'"));
                // The customer has no default address, so the final request reserves one for the new city.
                Assert.Equal("1", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key,
                    "select count(*) from CustomerModificationRequestData join CustomerModificationRequest using (CMR_ID) where CMR_ModifiedCustomer = 20100 and CMRD_FieldID = 'InternalID_CUSA_ID'"));
            }
            finally
            {
                // Runs even when an assertion fails, so the narrowed role does not carry over to
                // other tests.
                J46DraftAndPermissionTests.AllowAll(_fixture);
            }
        }

        [Fact]
        public async Task ApprovalsCountHoldsOtherUsersRequestsAwaitingApproval()
        {
            // Three rows await approval, but one was issued by the test user and another is
            // already approved. Only the two from users 8 and 9 should count, which gives 2.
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
