using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Security;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace AndroidRemuiService.Tests
{
    /// <summary>
    /// The servers stand-in (stubs/Servers) on a free port with its own data folder, and the running
    /// program pointed at it (GlobalCfg, restart). It knows user 7 as "jana" / "Secret1!".
    /// </summary>
    internal sealed class JobServer : IDisposable
    {
        public const string Login = "jana";
        public const string Password = "Secret1!";

        private readonly ApplicationLayerFixture _fixture;
        private readonly WebApplication _app;

        private readonly string _databaseCopy;

        private string _heldText;

        private Task _hold = Task.CompletedTask;

        /// <summary>
        /// With keepDatabase the program's database is copied aside while the program is stopped
        /// and put back at the end (a synchronization replaces or upgrades it).
        /// </summary>
        public JobServer(ApplicationLayerFixture fixture, string policyJson = "{}", Action<string> prepare = null, bool keepDatabase = false)
        {
            _fixture = fixture;
            DataFolder = Path.Combine(fixture.Root, "server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "security"));
            File.WriteAllText(Path.Combine(DataFolder, "security", "users.json"),
                "[{\"UserInternalId\":" + ApplicationLayerFixture.UserId + ",\"LoginName\":\"" + Login + "\",\"Password\":\"" + Password + "\"}]");
            File.WriteAllText(Path.Combine(DataFolder, "security", "policy.json"), policyJson);
            prepare?.Invoke(DataFolder);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _app = Servers.ServersHost.Create(new[] { "--Port=" + port, "--DataFolder=" + DataFolder });
            _app.Use(async (context, next) =>
            {
                if (_heldText != null && (context.Request.Path.ToString() + context.Request.QueryString).Contains(_heldText))
                {
                    await _hold;
                }
                await next();
            });
            _app.StartAsync().Wait();
            ApplicationLayerFixture.WriteGlobalConfig(fixture.ConfigFolderPath, "http://127.0.0.1:" + port);
            // The language manager reads (and a synchronization sends) the UI language from GlobalCfg.
            var globalConfig = Path.Combine(fixture.ConfigFolderPath, "GlobalCfg", "GlobalCfg.xml");
            File.WriteAllText(globalConfig, File.ReadAllText(globalConfig).Replace("</ConfigRoot>", "  <UILanguage>en</UILanguage>\n</ConfigRoot>"));
            fixture.Send(new Android.Content.Intent("ixritec.remui.stop"));
            if (keepDatabase)
            {
                _databaseCopy = fixture.DatabasePath + ".keep";
                File.Copy(fixture.DatabasePath, _databaseCopy, true);
            }
            Assert.Contains(ApplicationLayerFixture.StartedAction, fixture.Send(fixture.StartIntent()).Broadcasts);
        }

        public string DataFolder { get; }

        /// <summary>
        /// Holds every request whose address contains the text until the returned source is set,
        /// so that a test can act while a transfer is still running.
        /// </summary>
        public TaskCompletionSource<bool> HoldRequestsContaining(string text)
        {
            var hold = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _hold = hold.Task;
            _heldText = text;
            return hold;
        }

        /// <summary>
        /// The sync server's data: user 7 with its synchronized device, customers and storage file
        /// names in data/sync.db, and the SD_default upgrade that makes the client synchronize
        /// them (upload tables, keys, a trigger recording customer name changes, StorageFileNames).
        /// </summary>
        public static void PrepareSync(string dataFolder, params string[] statements)
        {
            Directory.CreateDirectory(Path.Combine(dataFolder, "upgrades"));
            var script = new System.Text.StringBuilder();
            // Key columns spelled as in the client's schema (clientdb_create.sql).
            var tables = new[] { ("User_tab", "USR_ID"), ("Devices", "DEV_ID"), ("Customer", "CUS_ID"), ("StorageFileNames", "StorageFilename") };
            script.Append("CREATE TABLE IF NOT EXISTS StorageFileNames (StorageFilename TEXT)\r\n;\r\n");
            for (int i = 0; i < tables.Length; i++)
            {
                // An upload table holds a changed flag per column of its table, and the action.
                script.Append("CREATE TABLE Upload_" + tables[i].Item1 + " AS SELECT * FROM " + tables[i].Item1 + " WHERE 0\r\n;\r\n");
                script.Append("ALTER TABLE Upload_" + tables[i].Item1 + " ADD COLUMN Action TEXT\r\n;\r\n");
                script.Append("INSERT INTO SyncTable (ST_ID, SD_ID, ST_SCHEMA, ST_TABLE, ST_UPLOADSCHEMA, ST_UPLOADTABLE, ST_SEQNO) SELECT " + (i + 1) + ", SD_ID, 'dbo', '" + tables[i].Item1 + "', 'dbo', 'Upload_" + tables[i].Item1 + "', " + (i + 1) + " FROM SyncDefinition WHERE SD_DEFINITION = 'SD_default'\r\n;\r\n");
                script.Append("INSERT INTO SyncTableKey (ST_ID, STK_FIELD) VALUES (" + (i + 1) + ", '" + tables[i].Item2 + "')\r\n;\r\n");
            }
            script.Append("CREATE TRIGGER Customer_Name_Update AFTER UPDATE OF CUS_Name ON Customer BEGIN INSERT INTO Upload_Customer (cus_id, cus_name, Action) VALUES (new.cus_id, 1, 'U'); UPDATE SyncTable SET ST_CHANGED = 1 WHERE ST_ID = 3; END\r\n;\r\n");
            script.Append("UPDATE DatabaseInfo SET DI_Version = 1 WHERE DI_SyncDefinition = 'SD_default'\r\n");
            File.WriteAllText(Path.Combine(dataFolder, "upgrades", "SD_default_1_0.sql"), script.ToString());
            using (var database = new Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers.Database(new DalleZo.Core.Implementations.Android.SQLiteDatabase.SQLiteConnection(Path.Combine(dataFolder, "sync.db")), null))
            {
                database.ExecuteNonQuery("CREATE TABLE User_tab (USR_ID INTEGER PRIMARY KEY, Active INTEGER, USR_FirstName TEXT, USR_LastName TEXT)");
                database.ExecuteNonQuery("INSERT INTO User_tab VALUES (" + ApplicationLayerFixture.UserId + ", 1, '" + ApplicationLayerFixture.UserFirstName + "', '" + ApplicationLayerFixture.UserLastName + "')");
                database.ExecuteNonQuery("CREATE TABLE Devices (DEV_ID INTEGER PRIMARY KEY, USR_ID INTEGER, DEV_FLAGS INTEGER)");
                database.ExecuteNonQuery("INSERT INTO Devices VALUES (1, " + ApplicationLayerFixture.UserId + ", 2)");
                database.ExecuteNonQuery("CREATE TABLE Customer (CUS_ID INTEGER PRIMARY KEY, CUS_INTTYPE INTEGER, CUS_Name TEXT, CUS_RealID TEXT)");
                database.ExecuteNonQuery("CREATE TABLE StorageFileNames (StorageFilename TEXT PRIMARY KEY)");
                foreach (var statement in statements)
                {
                    database.ExecuteNonQuery(statement);
                }
            }
        }

        public static void Execute(string path, string key, string statement)
        {
            using (var database = new Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers.Database(new DalleZo.Core.Implementations.Android.SQLiteDatabase.SQLiteConnection(path), key))
            {
                // The program may be writing after a synchronization: wait for its lock.
                database.ExecuteScalar<string>("PRAGMA busy_timeout = 10000");
                database.ExecuteNonQuery(statement);
            }
        }

        /// <summary>
        /// One value of a database (the program's with the key, or the server's sync.db).
        /// </summary>
        public static string Scalar(string path, string key, string statement)
        {
            using (var database = new Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers.Database(new DalleZo.Core.Implementations.Android.SQLiteDatabase.SQLiteConnection(path), key))
            {
                database.ExecuteScalar<string>("PRAGMA busy_timeout = 10000");
                return database.ExecuteScalar<string>(statement);
            }
        }

        /// <summary>
        /// Signs user 7 in with the password, as the sign-in page does: the stored token is then
        /// a session the server knows.
        /// </summary>
        public async System.Threading.Tasks.Task<Token> SignInAsync()
        {
            var manager = new Ixritec.ApplicationLayer.Core.Security.AuthenticationManager();
            Assert.Equal(AuthenticateStatus.Ok, (await manager.AuthenticateAsync(Login, Password)).Status);
            return await manager.GetLocalToken();
        }

        public void Dispose()
        {
            _app.StopAsync().Wait();
            ApplicationLayerFixture.WriteGlobalConfig(_fixture.ConfigFolderPath, "http://127.0.0.1:5080");
            if (_databaseCopy != null)
            {
                _fixture.Send(new Android.Content.Intent("ixritec.remui.stop"));
                File.Copy(_databaseCopy, _fixture.DatabasePath, true);
                File.Delete(_databaseCopy);
                Assert.Contains(ApplicationLayerFixture.StartedAction, _fixture.Send(_fixture.StartIntent()).Broadcasts);
            }
        }
    }
}
