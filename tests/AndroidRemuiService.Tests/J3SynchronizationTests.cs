/*
 * Runs synchronization against a local JobServer that serves a prepared server database, covering
 * full, upload-only and normal sync. StartServer seeds the server with a customer and two extra
 * tables, and registers those tables in the default sync definition script. Each test signs in
 * before calling Synchronization. Local database contents are read back through Local, which opens
 * the fixture database with ApplicationLayerFixture.Key; the server's sync.db is opened with a
 * null key.
 */
using System.IO;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Sync;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J3SynchronizationTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J3SynchronizationTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// The prepare callback gets the server data folder: PrepareSync receives the server rows
        /// and tables, and the appended script adds SyncTable entries 5 and 6 to SD_default with
        /// TER_ID and PRC_ID as their key fields. Each appended statement starts with a semicolon
        /// and line break so it stays separate from the last statement already in the file.
        /// </summary>
        private JobServer StartServer()
        {
            return new JobServer(_fixture, prepare: data =>
            {
                JobServer.PrepareSync(data,
                    "INSERT INTO Customer VALUES (3001, 1, 'J3 Alpha', 'J3-3001')",
                    "CREATE TABLE Territory (TER_ID INTEGER PRIMARY KEY, TER_NAME TEXT)",
                    "INSERT INTO Territory VALUES (3101, 'J3 North')",
                    "CREATE TABLE ProdCat (PRC_ID INTEGER PRIMARY KEY, PRC_NAME TEXT)",
                    "INSERT INTO ProdCat VALUES (3201, 'J3 Drinks')");
                // Territory and ProdCat are downloaded only (no upload table), by their keys.
                File.AppendAllText(Path.Combine(data, "upgrades", "SD_default_1_0.sql"),
                    ";\r\nINSERT INTO SyncTable (ST_ID, SD_ID, ST_SCHEMA, ST_TABLE, ST_SEQNO) SELECT 5, SD_ID, 'dbo', 'Territory', 5 FROM SyncDefinition WHERE SD_DEFINITION = 'SD_default'\r\n" +
                    ";\r\nINSERT INTO SyncTableKey (ST_ID, STK_FIELD) VALUES (5, 'TER_ID')\r\n" +
                    ";\r\nINSERT INTO SyncTable (ST_ID, SD_ID, ST_SCHEMA, ST_TABLE, ST_SEQNO) SELECT 6, SD_ID, 'dbo', 'ProdCat', 6 FROM SyncDefinition WHERE SD_DEFINITION = 'SD_default'\r\n" +
                    ";\r\nINSERT INTO SyncTableKey (ST_ID, STK_FIELD) VALUES (6, 'PRC_ID')\r\n");
            }, keepDatabase: true);
        }

        /// <summary>
        /// Returns one value as a string; the tests expect null when no row matches, as for
        /// customers that are absent locally.
        /// </summary>
        private string Local(string statement)
        {
            return JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, statement);
        }

        [Fact]
        public async Task FullSyncReplacesTheDatabaseWithTheServerDataAndKeepsTheUser()
        {
            using (var server = StartServer())
            {
                await server.SignInAsync();
                // A row that exists only locally; the full sync must drop it, which shows the
                // local database is replaced rather than merged.
                _fixture.Insert("Customer", ("CUS_ID", 3900), ("CUS_INTTYPE", 1), ("CUS_Name", "J3 Local only"));

                var result = await new Synchronization().FullSync(false);

                Assert.True(result.CoreSyncResult.ReturnCode == 0, result.CoreSyncResult.ReturnCodeDetails.ToString());
                Assert.False(result.SynchronizedUserMissing);
                Assert.Equal("J3 Alpha", Local("select CUS_Name from Customer where CUS_ID = 3001"));
                Assert.Null(Local("select CUS_Name from Customer where CUS_ID = 3900"));
                // The signed-in user is still the current user after the database is replaced.
                Assert.Equal(ApplicationLayerFixture.UserId, _fixture.Context.CurrentUser.UserInternalId);
            }
        }

        [Fact]
        public async Task UploadOnlySendsALocalChangeWithoutDownloadingAndNormalSyncDownloads()
        {
            using (var server = StartServer())
            {
                await server.SignInAsync();
                var synchronization = new Synchronization();
                // A first full sync gives both sides the same rows, so the two statements below
                // are the only pending changes: a new server customer 3002 and a local rename of
                // 3001.
                Assert.Equal(0, (await synchronization.FullSync(false)).CoreSyncResult.ReturnCode);
                var serverDatabase = Path.Combine(server.DataFolder, "sync.db");
                JobServer.Execute(serverDatabase, null, "INSERT INTO Customer VALUES (3002, 1, 'J3 Beta', 'J3-3002')");
                JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "UPDATE Customer SET CUS_Name = 'J3 Gamma' WHERE CUS_ID = 3001");

                // Upload-only must push the rename to the server while leaving customer 3002
                // absent locally.
                var uploadOnly = await synchronization.UploadOnlyAsync();

                Assert.True(uploadOnly.CoreSyncResult.ReturnCode == 0, uploadOnly.CoreSyncResult.ReturnCodeDetails.ToString());
                Assert.Equal("J3 Gamma", JobServer.Scalar(serverDatabase, null, "select CUS_Name from Customer where CUS_ID = 3001"));
                Assert.Null(Local("select CUS_Name from Customer where CUS_ID = 3002"));

                // The normal sync then brings 3002 down, and each of the three checks below
                // expects exactly one row per key after the second download.
                var normal = await synchronization.NormalSync();

                Assert.True(normal.CoreSyncResult.ReturnCode == 0, normal.CoreSyncResult.ReturnCodeDetails.ToString());
                Assert.Equal("J3 Beta", Local("select CUS_Name from Customer where CUS_ID = 3002"));
                // The rows the full synchronization brought are replaced, not added again.
                Assert.Equal("1", Local("select count(*) from Customer where CUS_ID = 3001"));
                Assert.Equal("1", Local("select count(*) from Territory where TER_ID = 3101"));
                Assert.Equal("1", Local("select count(*) from ProdCat where PRC_ID = 3201"));
                // The outcome of the normal sync is kept, so WasLastNormalSyncSuccessful can
                // report it after the call.
                Assert.True(Synchronization.WasLastNormalSyncSuccessful());
            }
        }
    }
}
