using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.ApplicationLayer;
using Ixritec.ApplicationLayer.Android;
using Ixritec.BusinessLayer.Android;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Xunit;

namespace AndroidRemuiService.Tests
{
    /// <summary>
    /// The program's start as the launcher runs it, shared by every test of the collection: a
    /// database built by the business layer's CreateDatabase and 013's sync tables, holding one
    /// user with a synchronized device, a GlobalCfg.xml and a token of that user; then
    /// RemuiService ixritec.remui.start with the launch extras. The application layer is one per
    /// process, like on a device.
    /// </summary>
    public class ApplicationLayerFixture : IDisposable
    {
        public const string ServiceName = "androidRemuiService.RemuiService";
        public const string StartedAction = "androidRemuiService.RemuiService.started";
        public const string StoppedAction = "androidRemuiService.RemuiService.stopped";
        public const string Key = "fixture-key";
        public const int UserId = 7;
        public const string UserFirstName = "Jana";
        public const string UserLastName = "Novak";

        public ApplicationLayerFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "remui-tests-" + Guid.NewGuid().ToString("N"));
            Application.RootFolder = Path.Combine(Root, "android");
            DatabasePath = Path.Combine(Root, "data", "client.db");
            ConfigFolderPath = Path.Combine(Root, "config");
            CreateDatabase(DatabasePath, Key, UserId, UserFirstName, UserLastName);
            WriteGlobalConfig(ConfigFolderPath, "http://127.0.0.1:5080");

            var run = Send(StartIntent());
            Assert.True(run.Broadcasts.Contains(StartedAction), run.Log);
        }

        public string Root { get; }

        public string DatabasePath { get; }

        public string ConfigFolderPath { get; }

        /// <summary>
        /// RemuiService's log (its start errors are written there).
        /// </summary>
        public string LogFolder => Path.Combine(Application.RootFolder, "external", "files", "OCB", "Log");

        public ApplicationSessionContext Context => ApplicationSessionContext.Instance;

        /// <summary>
        /// The token the launching app passes in TokenData for the user.
        /// </summary>
        public static string TokenData(int userId)
        {
            return "<Token><SessionId>" + Guid.NewGuid() + "</SessionId><UserInternalId>" + userId + "</UserInternalId><ExpirationDate></ExpirationDate></Token>";
        }

        /// <summary>
        /// ixritec.remui.start with the extras of 008's IntentParameterNames.
        /// </summary>
        public Intent StartIntent()
        {
            var intent = new Intent("ixritec.remui.start");
            intent.PutExtra("AuthenticationType", "Logon");
            intent.PutExtra("DatabasePath", DatabasePath);
            intent.PutExtra("TokenData", TokenData(UserId));
            intent.PutExtra("AccessKey", Key);
            intent.PutExtra("DeviceType", "Phone");
            intent.PutExtra("Culture", "en-US");
            intent.PutExtra("GlobalConfigRootFolderPath", ConfigFolderPath);
            intent.PutExtra("ImagesAndDocumentsFolderPath", Path.Combine(Root, "images"));
            intent.PutExtra("SalesFolderFolderPath", Path.Combine(Root, "salesfolder"));
            intent.PutExtra("ViewType", "Dashboard");
            intent.PutExtra("PackageName", Application.PackageNameValue);
            return intent;
        }

        /// <summary>
        /// Starts RemuiService with the intent as the launcher does and waits until the service
        /// has handled it; returns the broadcasts sent meanwhile and what the service logged.
        /// </summary>
        public ServiceRun Send(Intent intent)
        {
            var run = new ServiceRun();
            var logFile = Path.Combine(LogFolder, "RemuiService.log");
            int handled = CountHandled(logFile);
            long logLength = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            Action<Intent> listener = x => run.Broadcasts.Add(x.Action);
            Application.BroadcastSent += listener;
            try
            {
                Application.Components.StartService(Application.Components.FindService(ServiceName), intent);
                var deadline = DateTime.UtcNow.AddSeconds(120);
                while (CountHandled(logFile) == handled && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(50);
                }
            }
            finally
            {
                Application.BroadcastSent -= listener;
            }
            run.Log = File.ReadAllText(logFile).Substring((int)logLength);
            return run;
        }

        private static int CountHandled(string logFile)
        {
            if (!File.Exists(logFile))
            {
                return 0;
            }
            var text = File.ReadAllText(logFile);
            return text.Split("OnStartCommand end").Length + text.Split("OnStartCommand failed").Length - 2;
        }

        /// <summary>
        /// A new client database as 013 builds one (CreateDatabase, then createSyncTables.sql) with
        /// a user whose device is synchronized.
        /// </summary>
        public static void CreateDatabase(string path, string key, int userId, string firstName, string lastName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string syncTables;
            using (var reader = new StreamReader(typeof(ApplicationSessionContext).Assembly.GetManifestResourceStream("Ixritec.ApplicationLayer.DB.createSyncTables.sql")))
            {
                syncTables = reader.ReadToEnd();
            }
            using (var database = new Database(new SQLiteConnection(path), key))
            {
                database.ExecuteWithinTransaction(() =>
                {
                    BusinessLayerState.Instance.CreateDatabase(database);
                    database.ExecuteAsScript(syncTables);
                });
                Insert(database, "User_tab", ("USR_ID", userId), ("Active", 1), ("USR_FirstName", firstName), ("USR_LastName", lastName));
                Insert(database, "Devices", ("DEV_ID", 1), ("USR_ID", userId), ("DEV_FLAGS", 2));
            }
        }

        /// <summary>
        /// Inserts one row, values as parameters (synchronized rows hold their values as text).
        /// </summary>
        public static void Insert(Database database, string table, params (string Column, object Value)[] values)
        {
            database.ExecuteNonQuery(
                "insert into " + table + " (" + string.Join(", ", values.Select(x => x.Column)) + ") values (" + string.Join(", ", values.Select(x => "@" + x.Column)) + ")",
                values.Select(x => (DbParameter)new DbStringParameter(x.Column, x.Value == null ? null : Convert.ToString(x.Value, System.Globalization.CultureInfo.InvariantCulture), false)).ToArray());
        }

        /// <summary>
        /// Inserts rows into the running program's database (another connection with the key).
        /// </summary>
        public void Insert(string table, params (string Column, object Value)[] values)
        {
            using (var database = new Database(new SQLiteConnection(DatabasePath), Key))
            {
                Insert(database, table, values);
            }
        }

        /// <summary>
        /// ixritec.remui.stop, then ixritec.remui.start: the program reads the database afresh
        /// (current user, running trip and activity).
        /// </summary>
        public void Restart()
        {
            Send(new Intent("ixritec.remui.stop"));
            var run = Send(StartIntent());
            Assert.True(run.Broadcasts.Contains(StartedAction), run.Log);
        }

        public static void WriteGlobalConfig(string configFolderPath, string serverBasePath)
        {
            Directory.CreateDirectory(Path.Combine(configFolderPath, "GlobalCfg"));
            File.WriteAllText(Path.Combine(configFolderPath, "GlobalCfg", "GlobalCfg.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ConfigRoot>\n  <ServerBasePath>" + serverBasePath + "</ServerBasePath>\n  <DefaultLanguage>en</DefaultLanguage>\n  <UILanguage>en</UILanguage>\n  <IsFederatedLoginOn>false</IsFederatedLoginOn>\n</ConfigRoot>\n");
        }

        public void Dispose()
        {
            Send(new Intent("ixritec.remui.stop"));
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    public class ServiceRun
    {
        public System.Collections.Generic.List<string> Broadcasts { get; } = new System.Collections.Generic.List<string>();

        public string Log { get; set; }
    }

    [CollectionDefinition(Name)]
    public class ApplicationLayerCollection : ICollectionFixture<ApplicationLayerFixture>
    {
        public const string Name = "Application layer";
    }
}
