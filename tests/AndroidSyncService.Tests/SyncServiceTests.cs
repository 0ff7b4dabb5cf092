/*
 * Runs the sync client service inside the test process and checks its end broadcast and the rows
 * left in an encrypted client database. The server is either one hosted on a free loopback port or
 * a listener that answers every request with 500. Each test gets its own folder under a root
 * shared by the process. StartServer writes the server's upgrade script, session file and sync.db
 * before starting it, and CreateClientDatabase builds the client schema from embedded scripts.
 * Synchronize and the background test take the OneAtATime semaphore before subscribing to the
 * static broadcast event, so only one service run is observed at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Ixritec.SQLite;
using Ixritec.Sync.Client.MonoAndroid;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace AndroidSyncService.Tests
{
    /// <summary>
    /// Starts the sync service the way the launcher does and waits for its end broadcast.
    /// </summary>
    public class SyncServiceTests : IDisposable
    {
        /// <summary>
        /// Encrypts the client database in Execute and Names, and goes to the service as the
        /// AccessKey extra, so the service opens the same file the test reads.
        /// </summary>
        private const string ClientKey = "client key";

        // The server's upgrade script for SD_default: the upload table (a changed flag per column of
        // its table, and the action) and the synchronized table with its key.
        private const string UpgradeScript =
            "CREATE TABLE Upload_Customer AS SELECT * FROM Customer WHERE 0\r\n" +
            ";\r\n" +
            "ALTER TABLE Upload_Customer ADD COLUMN Action TEXT\r\n" +
            ";\r\n" +
            "INSERT INTO SyncTable (ST_ID, SD_ID, ST_SCHEMA, ST_TABLE, ST_UPLOADSCHEMA, ST_UPLOADTABLE, ST_SEQNO) SELECT 1, SD_ID, 'dbo', 'Customer', 'dbo', 'Upload_Customer', 1 FROM SyncDefinition WHERE SD_DEFINITION = 'SD_default'\r\n" +
            ";\r\n" +
            "INSERT INTO SyncTableKey (ST_ID, STK_FIELD) VALUES (1, 'CUS_ID')\r\n" +
            ";\r\n" +
            "UPDATE DatabaseInfo SET DI_Version = 1 WHERE DI_SyncDefinition = 'SD_default'\r\n";

        // The service and its logger live for the whole process, like on a device: one root for all tests.
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "syncservice-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Application's broadcast event and components are static. Without this gate, a run from a
        /// parallel test could complete another test's wait with its own end broadcast.
        /// </summary>
        private static readonly SemaphoreSlim OneAtATime = new SemaphoreSlim(1);
        /// <summary>
        /// A fresh folder per test under the shared root, so client.db, blobs and the server data
        /// never carry over between tests.
        /// </summary>
        private readonly string _root = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        // User 7's session as the sign-in stand-in keeps it (the sync server accepts only it).
        private readonly string _userSessionId = Guid.NewGuid().ToString();
        /// <summary>
        /// Set only by StartServer. The 500 test never calls it, which is why Dispose uses ?. on
        /// it.
        /// </summary>
        private WebApplication _server;

        public SyncServiceTests()
        {
            // Set again by every instance, always to the same process-wide Root.
            Application.RootFolder = Root;
            // Passed to every run as BlobsFolderPath; it is created here so the folder exists
            // before the first run.
            Directory.CreateDirectory(Path.Combine(_root, "blobs"));
        }

        public void Dispose()
        {
            _server?.StopAsync().Wait();
            // An IOException from the delete, for example a file still held open, is swallowed so
            // that cleanup does not fail the test; the folder is then left in temp.
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Binding port 0 lets the OS choose an unused loopback port. The port is read from the
        /// bound endpoint and the listener is released so a server can bind it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private string StartServer()
        {
            var dataFolder = Path.Combine(_root, "server");
            Directory.CreateDirectory(Path.Combine(dataFolder, "upgrades"));
            File.WriteAllText(Path.Combine(dataFolder, "upgrades", "SD_default_1_0.sql"), UpgradeScript);
            Directory.CreateDirectory(Path.Combine(dataFolder, "security"));
            // Writes, for example, {"<guid>":{"UserInternalId":7}}. Only _userSessionId maps to
            // user 7, so a run sending any other id is refused.
            File.WriteAllText(Path.Combine(dataFolder, "security", "sessions.json"), "{\"" + _userSessionId + "\":{\"UserInternalId\":7}}");
            // A null key leaves the server's sync.db unencrypted. Rows 1 'Alpha' and 2 'Beta' are
            // what a successful client run must end up with.
            Execute(Path.Combine(dataFolder, "sync.db"), null,
                "CREATE TABLE Customer (CUS_ID INTEGER PRIMARY KEY, CUS_Name TEXT)",
                "INSERT INTO Customer VALUES (1, 'Alpha')",
                "INSERT INTO Customer VALUES (2, 'Beta')");
            var port = FreePort();
            _server = Servers.ServersHost.Create(new[] { "--Port=" + port, "--DataFolder=" + dataFolder });
            _server.StartAsync().Wait();
            return "http://127.0.0.1:" + port;
        }

        /// <summary>
        /// Runs each statement in its own command, in the given order, on one connection. Later
        /// statements can rely on earlier ones, such as a table created first.
        /// </summary>
        private static void Execute(string path, string key, params string[] statements)
        {
            using (var connection = new SQLiteConnection(path, null))
            {
                connection.Open();
                // The key is set right after Open and before any statement, so the whole file is
                // written encrypted. A null key skips this.
                if (key != null)
                {
                    connection.Key(key);
                }
                foreach (var statement in statements)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// A new client database as the README makes it: clientdb_create.sql, then createSyncTables.sql.
        /// </summary>
        private string CreateClientDatabase()
        {
            var path = Path.Combine(_root, "client.db");
            var statements = new List<string>();
            foreach (var name in new[] { "clientdb_create.sql", "createSyncTables.sql" })
            {
                string script;
                // Resources are looked up by bare file name. A missing one makes
                // GetManifestResourceStream return null, and the StreamReader constructor then
                // throws.
                using (var reader = new StreamReader(typeof(SyncServiceTests).Assembly.GetManifestResourceStream(name)))
                {
                    script = reader.ReadToEnd();
                }
                // Splits at a line whose first non-blank character is ';'. For example,
                // "A\r\n;\r\nB" gives "A" and "\r\nB". A ';' inside a line does not split, so
                // statements that contain semicolons stay whole.
                foreach (var statement in Regex.Split(script, "\r?\n[\t ]*;"))
                {
                    // Drops the blank pieces, such as whitespace after a final ';'.
                    if (statement.Trim().Length > 0)
                    {
                        statements.Add(statement);
                    }
                }
            }
            Execute(path, ClientKey, statements.ToArray());
            return path;
        }

        /// <summary>
        /// Reads customer names in CUS_ID order with the client key. It returns an empty list when
        /// Customer has no rows.
        /// </summary>
        private static List<string> Names(string path)
        {
            var result = new List<string>();
            using (var connection = new SQLiteConnection(path, null))
            {
                connection.Open();
                connection.Key(ClientKey);
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT CUS_Name FROM Customer ORDER BY CUS_ID";
                    using (var reader = command.ExecuteQuery())
                    {
                        while (reader.Read())
                        {
                            result.Add(reader.GetText(0));
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sends ixritec.sync.client.Synchronize with the extras the app passes and returns the
        /// ixritec.sync.client.end broadcast.
        /// </summary>
        private async Task<Intent> Synchronize(string serverUri, string database, string syncMode = "Full", string userSessionId = null)
        {
            var intent = new Intent("ixritec.sync.client.Synchronize");
            intent.PutExtra(ServiceStartExtraDataName.ConnectionString, database);
            intent.PutExtra(ServiceStartExtraDataName.AccessKey, ClientKey);
            intent.PutExtra(ServiceStartExtraDataName.ServerUri, serverUri);
            intent.PutExtra(ServiceStartExtraDataName.UserId, "7");
            intent.PutExtra(ServiceStartExtraDataName.SyncMode, syncMode);
            intent.PutExtra(ServiceStartExtraDataName.BlobsFolderPath, Path.Combine(_root, "blobs"));
            intent.PutExtra(ServiceStartExtraDataName.NotificationDescription, "Synchronization");
            intent.PutExtra(ServiceStartExtraDataName.ExecuteUpgrade, true);
            intent.PutExtra("UserSessionId", userSessionId ?? _userSessionId);
            // Continuations run asynchronously, so the awaiting test does not resume inline on the
            // thread that raises the broadcast.
            var end = new TaskCompletionSource<Intent>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<Intent> listener = x =>
            {
                if (x.Action == BroadcastAction.End)
                {
                    end.TrySetResult(x);
                }
            };
            // The gate is taken before subscribing, so only this run's broadcasts reach the
            // listener.
            await OneAtATime.WaitAsync();
            Application.BroadcastSent += listener;
            try
            {
                Application.Components.StartService(Application.Components.FindService("ixritec.sync.client.monoandroid.SyncService"), intent);
                // Waits at most 60 seconds for the end broadcast. The delay task winning the race
                // fails the assertion below.
                var done = await Task.WhenAny(end.Task, Task.Delay(TimeSpan.FromSeconds(60)));
                Assert.True(done == end.Task, "no end was broadcast");
                // The service stops itself after the end broadcast; the next run starts after that.
                SpinWait.SpinUntil(() => !Application.Components.IsAnyRunning, TimeSpan.FromSeconds(30));
                // The task has already completed at this point, so Result does not block.
                return end.Task.Result;
            }
            finally
            {
                // Runs even when an assertion throws. Otherwise the listener would stay attached
                // and every later WaitAsync would block forever.
                Application.BroadcastSent -= listener;
                OneAtATime.Release();
            }
        }

        [Fact]
        public async Task FullSyncFillsTheDatabaseAndBroadcastsSuccess()
        {
            var serverUri = StartServer();
            var database = CreateClientDatabase();

            // A session the server does not know (not signed in) is refused as an authentication failure.
            var refused = await Synchronize(serverUri, database, userSessionId: Guid.NewGuid().ToString());
            // An unknown session id must end with ReturnCode 101. ReturnDetails is the assertion
            // message, so a failure shows the service's own text.
            Assert.True(refused.GetIntExtra(BroadcastExtraDataName.ReturnCode, -1) == 101, refused.GetStringExtra(BroadcastExtraDataName.ReturnDetails));
            // The refused run left the client Customer table empty.
            Assert.Empty(Names(database));

            var end = await Synchronize(serverUri, database);

            Assert.True(end.GetIntExtra(BroadcastExtraDataName.ReturnCode, -1) == 0, end.GetStringExtra(BroadcastExtraDataName.ReturnDetails));
            // Both server rows arrived in CUS_ID order: 1 'Alpha', 2 'Beta'.
            Assert.Equal(new[] { "Alpha", "Beta" }, Names(database));

            // A normal synchronization brings the same rows again: they replace the ones there.
            end = await Synchronize(serverUri, database, "Normal");

            Assert.True(end.GetIntExtra(BroadcastExtraDataName.ReturnCode, -1) == 0, end.GetStringExtra(BroadcastExtraDataName.ReturnDetails));
            Assert.Equal(new[] { "Alpha", "Beta" }, Names(database));
        }

        [Fact]
        public async Task BackgroundSyncStopsTheServiceWhenItsRunEnds()
        {
            var serverUri = StartServer();
            var database = CreateClientDatabase();
            // A Full run first, so the background Normal run starts from an upgraded and filled
            // client database.
            await Synchronize(serverUri, database);
            var intent = new Intent("ixritec.sync.client.SynchronizeBackground");
            intent.PutExtra(ServiceStartExtraDataName.ConnectionString, database);
            intent.PutExtra(ServiceStartExtraDataName.AccessKey, ClientKey);
            intent.PutExtra(ServiceStartExtraDataName.ServerUri, serverUri);
            intent.PutExtra(ServiceStartExtraDataName.UserId, "7");
            intent.PutExtra(ServiceStartExtraDataName.SyncMode, "Normal");
            intent.PutExtra(ServiceStartExtraDataName.BlobsFolderPath, Path.Combine(_root, "blobs"));
            intent.PutExtra("UserSessionId", _userSessionId);
            intent.PutExtra("allowMobileConnectionForBlobs", true);
            intent.PutExtra("allowMobileConnectionForData", true);
            intent.PutExtra(ServiceStartExtraDataName.BasicAuthLogin, "proxy user");
            intent.PutExtra(ServiceStartExtraDataName.BasicAuthPassword, "proxy password");
            var status = new TaskCompletionSource<Intent>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<Intent> listener = x =>
            {
                // Only a status change whose syncAction extra is 0 ends the wait. The -1 default
                // keeps out broadcasts that lack the extra.
                if (x.Action == "ixritec.sync.client.syncStatusChanged" && x.GetIntExtra("syncAction", -1) == 0)
                {
                    status.TrySetResult(x);
                }
            };
            await OneAtATime.WaitAsync();
            Application.BroadcastSent += listener;
            try
            {
                Application.Components.StartService(Application.Components.FindService("ixritec.sync.client.monoandroid.SyncService"), intent);
                Assert.True(await Task.WhenAny(status.Task, Task.Delay(TimeSpan.FromSeconds(60))) == status.Task, "the background run did not end");

                // Unlike in Synchronize, the wait's result is asserted here. A service still
                // running after 30 seconds fails this test.
                Assert.True(SpinWait.SpinUntil(() => !Application.Components.IsAnyRunning, TimeSpan.FromSeconds(30)), "the service still runs");
                // The saved settings keep the basic-auth password out of the plain preferences.
                Assert.Null(Application.Context.GetSharedPreferences(AndroidSync.AndroidSyncSharedPreferencesName, FileCreationMode.Private).GetString("ServerAuthPassKey", null));
            }
            finally
            {
                Application.BroadcastSent -= listener;
                OneAtATime.Release();
            }
        }

        [Fact]
        public async Task ServerErrorBroadcastsTheHttpFailureCode()
        {
            var port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Answers every request with 500 until the listener stops. Its task is discarded
                // because the using block ends the listening.
                _ = Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        var context = await listener.GetContextAsync();
                        context.Response.StatusCode = 500;
                        context.Response.Close();
                    }
                });

                // No StartServer here, so _server stays null.
                var end = await Synchronize("http://127.0.0.1:" + port, CreateClientDatabase());

                // A 500 from the server must end the run with ReturnCode 560.
                Assert.True(end.GetIntExtra(BroadcastExtraDataName.ReturnCode, -1) == 560, end.GetStringExtra(BroadcastExtraDataName.ReturnDetails));
            }
        }
    }
}
