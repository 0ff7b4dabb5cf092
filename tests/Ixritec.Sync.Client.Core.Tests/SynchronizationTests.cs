/*
 * Runs the client synchronization engine against a locally hosted sync server and checks the rows
 * on both sides. The constructor seeds the server data folder with an upgrade script, a session
 * for user 7 and an unencrypted sync.db holding two Customer rows. Each test then builds an
 * encrypted client database from the embedded sync tables script and runs a full sync through
 * FullSync. It changes rows or writes download packages by hand, drives the engine, and reads
 * CU_NAME on the client or the server with Names. Every request to the server carries the session
 * id through SignedIn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using DalleZo.Core.Implementations.Android.IO;
using DalleZo.Core.Implementations.Logging;
using Ixritec.SQLite;
using Ixritec.Sync.Client.Core;
using Ixritec.Sync.Client.Core.Uploading;
using Ixritec.Sync.Client.MonoAndroid;
using Ixritec.Sync.Client.MonoAndroid.ClientDatabase;
using Ixritec.Sync.Client.MonoAndroid.HttpCommunication;
using Ixritec.Sync.CommonImplementations.Compression;
using Ixritec.Sync.Contract;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Ixritec.Sync.Client.Core.Tests
{
    public class SynchronizationTests : IDisposable
    {
        /// <summary>
        /// Key for the client database; the server database is opened without one (key null).
        /// </summary>
        private const string ClientKey = "client key";

        // The server's upgrade script for SD_default: the upload table, the synchronized table with
        // its key, and the trigger that records local changes.
        private const string UpgradeScript =
            "CREATE TABLE Upload_Customer (CU_ID INTEGER, CU_NAME INTEGER, Action TEXT)\r\n" +
            ";\r\n" +
            "INSERT INTO SyncTable (ST_ID, SD_ID, ST_SCHEMA, ST_TABLE, ST_UPLOADSCHEMA, ST_UPLOADTABLE, ST_SEQNO) SELECT 1, SD_ID, 'dbo', 'Customer', 'dbo', 'Upload_Customer', 1 FROM SyncDefinition WHERE SD_DEFINITION = 'SD_default'\r\n" +
            ";\r\n" +
            "INSERT INTO SyncTableKey (ST_ID, STK_FIELD) VALUES (1, 'CU_ID')\r\n" +
            ";\r\n" +
            "CREATE TRIGGER Customer_Update AFTER UPDATE OF CU_NAME ON Customer BEGIN INSERT INTO Upload_Customer (CU_ID, CU_NAME, Action) VALUES (new.CU_ID, 1, 'U'); UPDATE SyncTable SET ST_CHANGED = 1 WHERE ST_ID = 1; END\r\n" +
            ";\r\n" +
            "UPDATE DatabaseInfo SET DI_Version = 1 WHERE DI_SyncDefinition = 'SD_default'\r\n";

        /// <summary>
        /// One temporary folder per test instance holds the server data, the client working folder
        /// and client.db; Dispose deletes it.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "synctest-" + Guid.NewGuid().ToString("N"));
        // User 7's session as the sign-in stand-in keeps it (the sync server accepts only it).
        private readonly string _userSessionId = Guid.NewGuid().ToString();
        private readonly WebApplication _server;
        private readonly string _serverUri;

        public SynchronizationTests()
        {
            var dataFolder = Path.Combine(_root, "server");
            Directory.CreateDirectory(Path.Combine(dataFolder, "upgrades"));
            // The file name ties the script to the SD_default definition and its version numbers.
            File.WriteAllText(Path.Combine(dataFolder, "upgrades", "SD_default_1_0.sql"), UpgradeScript);
            Directory.CreateDirectory(Path.Combine(dataFolder, "security"));
            // Maps the generated session id to user 7, the same user id that each SyncInfo in the
            // tests passes as its last argument.
            File.WriteAllText(Path.Combine(dataFolder, "security", "sessions.json"), "{\"" + _userSessionId + "\":{\"UserInternalId\":7}}");
            Execute(Path.Combine(dataFolder, "sync.db"), null,
                "CREATE TABLE Customer (CU_ID INTEGER PRIMARY KEY, CU_NAME TEXT)",
                "INSERT INTO Customer VALUES (1, 'Alpha')",
                "INSERT INTO Customer VALUES (2, 'Beta')");

            // Same free-port trick: the OS picks a loopback port, which is released at once for
            // the server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = Servers.ServersHost.Create(new[] { "--Port=" + port, "--DataFolder=" + dataFolder });
            _server.StartAsync().Wait();
            // Points at the service path on that port, not just the host.
            _serverUri = "http://127.0.0.1:" + port + "/Synchronization/SyncService.svc";
        }

        public void Dispose()
        {
            _server.StopAsync().Wait();
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Runs each statement as its own non-query command on one connection. A non-null key is
        /// applied right after Open and before any statement, which an encrypted database needs
        /// before it can be read.
        /// </summary>
        private static void Execute(string path, string key, params string[] statements)
        {
            using (var connection = new SQLiteConnection(path, null))
            {
                connection.Open();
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
        /// Returns CU_NAME of every Customer row ordered by CU_ID, so assertions compare names in
        /// id order, such as Alpha then Beta for ids 1 and 2. The key is handled as in Execute.
        /// </summary>
        private static List<string> Names(string path, string key)
        {
            var result = new List<string>();
            using (var connection = new SQLiteConnection(path, null))
            {
                connection.Open();
                if (key != null)
                {
                    connection.Key(key);
                }
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT CU_NAME FROM Customer ORDER BY CU_ID";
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
        /// Builds the engine the way the Android application layer's factory does.
        /// </summary>
        private ISynchronization CreateEngine()
        {
            var workingFolder = Path.Combine(_root, "client");
            // The temp folder must exist before the connection factory is given its path.
            Directory.CreateDirectory(Path.Combine(workingFolder, "temp"));
            return new Synchronization(new AndroidBufferedStreamFactory(), new SqliteMonoConnectionFactory(Path.Combine(workingFolder, "temp")),
                new AndroidHttpCommunication(), new NetAndMonoAndroidCompressionStream(), new AndroidFolder(workingFolder), LogLevel.Debug);
        }

        private string CreateClientDatabase()
        {
            var path = Path.Combine(_root, "client.db");
            string script;
            // Reads the sync tables script embedded in the test assembly under the name
            // createSyncTables.sql.
            using (var reader = new StreamReader(typeof(SynchronizationTests).Assembly.GetManifestResourceStream("createSyncTables.sql")))
            {
                script = reader.ReadToEnd();
            }
            // Customer is created first, so the sync tables and the upgrade script can refer to
            // it.
            var statements = new List<string> { "CREATE TABLE Customer (CU_ID INTEGER PRIMARY KEY, CU_NAME TEXT)" };
            // Splits on CRLF, optional tabs or spaces, then ";". For example "A\r\n;\r\nB" gives
            // "A" and "\r\nB"; the leading line break is kept but still passes the check below.
            foreach (var statement in Regex.Split(script, "\r\n[\t ]*;"))
            {
                // Skips fragments that are only whitespace, such as the one after a trailing
                // separator.
                if (statement.Trim().Length > 0)
                {
                    statements.Add(statement);
                }
            }
            Execute(path, ClientKey, statements.ToArray());
            return path;
        }

        /// <summary>
        /// The sync info as the app sends it: with the signed-in user's session.
        /// </summary>
        private SyncInfo SignedIn(SyncInfo syncInfo)
        {
            // Changes and returns the same object; without this parameter the server has no
            // session for the request.
            syncInfo.Parameters["UserSessionId"] = _userSessionId;
            return syncInfo;
        }

        /// <summary>
        /// Puts a download package with the given Customer rows where the engine keeps them.
        /// </summary>
        private void WriteDownloadPackage(string name, string rows)
        {
            // The engine's working folder is _root/client, so this is where it looks for packages
            // waiting to be applied; the folder is created if needed.
            var folder = Directory.CreateDirectory(Path.Combine(_root, "client", "Synchronization", "DownloadPackages")).FullName;
            File.WriteAllText(Path.Combine(folder, name),
                "<Data><InsertUpdates><Table schema=\"dbo\" name=\"Customer\" syncDefinition=\"SD_default\">" + rows + "</Table></InsertUpdates></Data>");
        }

        private void FullSync(ISynchronization engine, string database)
        {
            var full = engine.Start(SignedIn(new SyncInfo(database, ClientKey, _serverUri, null, null, SyncMode.Full, "7")));
            Assert.True(full.ReturnCode == 0, full.ReturnCodeDetails);
            // Applies the package that the full sync leaves behind, so the client holds the server
            // rows afterwards.
            engine.ProcessDownloadPackage(database, ClientKey, true, true);
        }

        [Fact]
        public void FullSyncDownloadsTheServerRowsAndNormalSyncUploadsALocalChange()
        {
            var database = CreateClientDatabase();
            var engine = CreateEngine();

            FullSync(engine, database);
            Assert.Equal(new[] { "Alpha", "Beta" }, Names(database, ClientKey));

            // This update fires the trigger installed by the upgrade script, which records the
            // change in Upload_Customer and marks the table as changed.
            Execute(database, ClientKey, "UPDATE Customer SET CU_NAME = 'Gamma' WHERE CU_ID = 2");
            engine.CreateUploadPackage(database, ClientKey, SyncMode.ManualNormal, true);
            var normal = engine.Start(SignedIn(new SyncInfo(database, ClientKey, _serverUri, null, null, SyncMode.ManualNormal, "7")));
            Assert.True(normal.ReturnCode == 0, normal.ReturnCodeDetails);
            // The server database is read without a key, showing that the uploaded change reached
            // it.
            Assert.Equal(new[] { "Alpha", "Gamma" }, Names(Path.Combine(_root, "server", "sync.db"), null));
        }

        [Fact]
        public void UploadOnlySyncUploadsWithoutDownloading()
        {
            var database = CreateClientDatabase();
            var engine = CreateEngine();
            FullSync(engine, database);

            Execute(database, ClientKey, "UPDATE Customer SET CU_NAME = 'Delta' WHERE CU_ID = 1");
            engine.CreateUploadPackage(database, ClientKey, SyncMode.ManualUploadOnly, true);
            // Before starting, the only package waiting is an upload-only one.
            Assert.Equal(ExistUploadPackages.AllUploadOnly, engine.ExistsNotProcessedUploadPackage());
            var result = engine.Start(SignedIn(new SyncInfo(database, ClientKey, _serverUri, null, null, SyncMode.ManualUploadOnly, "7")));

            Assert.True(result.ReturnCode == 0, result.ReturnCodeDetails);
            Assert.Equal(new[] { "Delta", "Beta" }, Names(Path.Combine(_root, "server", "sync.db"), null));
            // After the upload-only sync nothing is left to upload and no download package was
            // created.
            Assert.Equal(ExistUploadPackages.No, engine.ExistsNotProcessedUploadPackage());
            Assert.False(engine.ExistsNotProcessedDownloadPackage());
        }

        [Fact]
        public void PackageWithExplicitRowEndTagsUpdatesEveryRowOfTheTable()
        {
            var database = CreateClientDatabase();
            var engine = CreateEngine();
            FullSync(engine, database);

            // Rows closed with explicit end tags, not self-closing ones; both rows must change.
            WriteDownloadPackage("7_ManualNormal_20260101000000.xml", "<Row CU_ID=\"1\" CU_NAME=\"Gamma\"></Row><Row CU_ID=\"2\" CU_NAME=\"Delta\"></Row>");
            engine.ProcessDownloadPackage(database, ClientKey);

            Assert.Equal(new[] { "Gamma", "Delta" }, Names(database, ClientKey));
        }

        [Fact]
        public void EveryWaitingDownloadPackageIsProcessedInTurn()
        {
            var database = CreateClientDatabase();
            var engine = CreateEngine();
            FullSync(engine, database);

            WriteDownloadPackage("7_ManualNormal_20260101000000.xml", "<Row CU_ID=\"1\" CU_NAME=\"Gamma\" />");
            // The pause gives the second file a later write time; its name also carries a later
            // timestamp, so it sorts after the first by either measure.
            System.Threading.Thread.Sleep(50);
            WriteDownloadPackage("7_ManualNormal_20260101000001.xml", "<Row CU_ID=\"1\" CU_NAME=\"Delta\" />");
            engine.ProcessDownloadPackage(database, ClientKey);
            // One call applies one package, so after the first call the second is still waiting.
            Assert.True(engine.ExistsNotProcessedDownloadPackage());
            engine.ProcessDownloadPackage(database, ClientKey);

            // The older package goes first, so the newer value stays.
            Assert.Equal(new[] { "Delta", "Beta" }, Names(database, ClientKey));
        }

        [Fact]
        public void DateTimeValueIsUploadedAsInvariantTextUnderAnotherCulture()
        {
            var database = CreateClientDatabase();
            // Customer is rebuilt with a DATETIME column before the full sync, so the value below
            // is handled as a date and time.
            Execute(database, ClientKey, "DROP TABLE Customer", "CREATE TABLE Customer (CU_ID INTEGER PRIMARY KEY, CU_NAME DATETIME)");
            var engine = CreateEngine();
            FullSync(engine, database);

            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // fi-FI formats dates and times differently from the invariant culture, so a
            // culture-dependent conversion would change the uploaded text.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
            try
            {
                Execute(database, ClientKey, "UPDATE Customer SET CU_NAME = '2024-03-05 14:07:09' WHERE CU_ID = 1");
                engine.CreateUploadPackage(database, ClientKey, SyncMode.ManualUploadOnly, true);
                var result = engine.Start(SignedIn(new SyncInfo(database, ClientKey, _serverUri, null, null, SyncMode.ManualUploadOnly, "7")));
                Assert.True(result.ReturnCode == 0, result.ReturnCodeDetails);
            }
            finally
            {
                // The culture is restored in finally, so a failure here cannot leak fi-FI into
                // later tests.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }

            // The server must hold exactly the text written on the client.
            Assert.Equal(new[] { "2024-03-05 14:07:09", "Beta" }, Names(Path.Combine(_root, "server", "sync.db"), null));
        }
    }
}
