/*
 * Downloads database upgrade scripts from the sync server and applies them to the client database.
 * DownloadScripts posts the client's current versions to the server's Upgrade address, streams the
 * reply into a temp file and then copies it into the scripts folder. UpgradeDatabase later picks
 * one .dat file from that folder, deserializes it and runs its upgrades in a single transaction,
 * skipping those the stored versions show as already applied. Both methods lock on a
 * caller-supplied key object around folder listing, copying and deleting, so these steps do not
 * interleave when both get the same key. DatabaseUpgrading and DatabaseUpgraded are raised only
 * around a script that holds at least one upgrade.
 */
namespace Ixritec.Sync.Core.DatabaseUpgrading
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Ixritec.Sync.Client.Core;
    using Ixritec.Sync.Client.Core.ClientDatabase;
    using Ixritec.Sync.Client.Core.HttpCommunication;
    using Ixritec.Sync.Client.Core.Logging;
    using Ixritec.Sync.Contract;
    using Ixritec.Sync.Core.DatabaseUpgrading.UpgradeDbDataGetting;
    using Ixritec.Sync.Core.DatabaseUpgrading.UriCreating;
    using Ixritec.Sync.DataCommon.Database;
    using Ixritec.Sync.DataCommon.Database.Transaction;

    using DalleZo.Core.Implementations.NetworkCommunication;
    using DalleZo.Core.Interfaces.IO;
    using DalleZo.Core.Interfaces.NetworkCommunication;

    public class DatabaseUpgrader : IDatabaseUpgrader
    {
        #region Constants

        /// <summary>
        /// Chunk size in bytes for CopyStream; cancellation is checked once per chunk.
        /// </summary>
        private const int BufferSize = 1024;

        /// <summary>
        /// Arguments fill it as version, '_', bug-fix version, '_', '_', user id, '_', sync mode,
        /// timestamp, ".dat", so FeDbVersion 5, BugFixVersion 2 and UserId 42 give "5_2__42_"
        /// followed by the mode, the timestamp and ".dat".
        /// </summary>
        private const string ScriptFilePattern = "{0}{1}{2}{1}{3}{4}{5}{6}{7}{8}";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Turns syncInfo.ServerUri into the address DownloadScripts posts to.
        /// </summary>
        private readonly IUpgradeUriCreator _upgradeUriCreator;

        /// <summary>
        /// Creates the network client used for the POST in DownloadScripts.
        /// </summary>
        private readonly IHttpCommunication _httpCommunication;

        /// <summary>
        /// Opens the connection on which UpgradeDatabase runs every upgrade of a script.
        /// </summary>
        private readonly IDatabaseConnectionFactory _databaseConnectionFactory;

        /// <summary>
        /// Supplies the versions already recorded per sync definition; UpgradeDatabase compares
        /// each upgrade against them.
        /// </summary>
        private readonly IUpgradeDbDataGetter _upgradeDbDataGetter;

        #endregion Fields

        #region Constructor

        public DatabaseUpgrader(
            IUpgradeUriCreator upgradeUriCreator,
            IHttpCommunication httpCommunication,
            IDatabaseConnectionFactory databaseConnectionFactory,
            IUpgradeDbDataGetter upgradeDbDataGetter)
        {
            _upgradeUriCreator = upgradeUriCreator;
            _httpCommunication = httpCommunication;
            _databaseConnectionFactory = databaseConnectionFactory;
            _upgradeDbDataGetter = upgradeDbDataGetter;
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Raised just before a script's upgrades run; not raised when there is no script or its
        /// upgrade list is empty.
        /// </summary>
        public event EventHandler DatabaseUpgrading;

        /// <summary>
        /// Raised only after the transaction commits; a failing upgrade throws before this point.
        /// </summary>
        public event EventHandler DatabaseUpgraded;

        #endregion Events

        #region Methods

        /// <summary>
        /// Applies at most one script per call: the .dat file whose name sorts last; any other
        /// files stay in the folder for later calls.
        /// </summary>
        public void UpgradeDatabase(
            IFolder upgradeScriptsFolder,
            string connectionString,
            string key,
            object upgradeScriptsFolderSyncKey)
        {
            ClientLogger.LogNotice("Upgrade database started.");
            IFile file;
            lock (upgradeScriptsFolderSyncKey)
            {
                var upgradeFiles =
                    upgradeScriptsFolder.GetFilesAsync(CancellationToken.None, ".dat").Result.OrderByDescending(
                        x => x.Name).ToList();
                if (upgradeFiles.Count > 1)
                {
                    var items = upgradeFiles.Select(x => x.Name);
                    ClientLogger.LogNotice("Exist more than one upgrade script: {0}", string.Join(",", items));
                }

                // Null when the folder holds no .dat file, in which case only the start and finish
                // notices are logged.
                file = upgradeFiles.FirstOrDefault();
            }

            if (file != null)
            {
                // The finally block deletes the chosen script whether its upgrades succeed, fail
                // or are empty, while any exception still propagates to the caller.
                try
                {
                    var upgradeResponse = ReadScript(file);
                    var upgrades = upgradeResponse.Upgrades.ToList();
                    if (upgrades.Any())
                    {
                        OnDatabaseUpgrading();
                        ClientLogger.LogNotice("Execution upgrade script {0} started.", file.Name);
                        // Keys ignore case, so they match upgrade.SyncDefinition regardless of
                        // casing; two stored rows differing only in case make ToDictionary throw
                        // before anything runs.
                        var upgradeDefinitions =
                            _upgradeDbDataGetter.GetUpgradeDbData(connectionString, key)
                                .ToDictionary(x => x.SyncDefinition, StringComparer.InvariantCultureIgnoreCase);

                        using (var databaseConnection = _databaseConnectionFactory.Create(connectionString, key))
                        {
                            // All upgrades share one transaction: if any statement fails, every
                            // earlier upgrade of this script is rolled back too.
                            ExecuteWithinTransaction(
                                databaseConnection,
                                transaction =>
                                    {
                                        foreach (var upgrade in upgrades)
                                        {
                                            ExecuteUpgrade(transaction, databaseConnection, upgrade, upgradeDefinitions);
                                        }
                                    });
                        }

                        ClientLogger.LogNotice("Execution upgrade script {0} finished.", file.Name);
                        OnDatabaseUpgraded();
                    }
                }
                finally
                {
                    // Deleting under the same lock keeps the removal from overlapping a copy that
                    // DownloadScripts makes with that key.
                    lock (upgradeScriptsFolderSyncKey)
                    {
                        file.DeleteAsync(CancellationToken.None).Wait();
                        ClientLogger.LogNotice("Upgrade database script {0} removed.", file.Name);
                    }
                }
            }

            ClientLogger.LogNotice("Upgrade database finished.");
        }

        /// <summary>
        /// Sends the default definition and every custom definition to the server and stores the
        /// returned script in upgradeScriptsFolder for a later UpgradeDatabase call.
        /// </summary>
        public void DownloadScripts(
            SyncInfo syncInfo,
            Guid sessionId,
            IFolder upgradeScriptsFolder,
            IFolder tempFolder,
            object scriptsFolderSyncKey,
            UpgradeDbData upgradeDbData)
        {
            LogMessageWithUpgradeData("Download upgrade scripts started.", upgradeDbData);

            // The default definition is placed first, followed by the custom ones in their given
            // order.
            var upgradeDefinitions = new List<UpgradeDefinition>();
            upgradeDefinitions.Add(upgradeDbData.DefaultUpgradeDefinition);
            upgradeDefinitions.AddRange(upgradeDbData.CustomUpgradeDefinitions);
            
            var upgradeSynchronizationRequest = new UpgradeSynchronizationRequest
                                                    {
                                                        SessionId = sessionId,
                                                        UpgradeDefinitions = upgradeDefinitions,
                                                        Parameters =
                                                            new Dictionary<string, string>()
                                                    };

            var serverUploadUri = _upgradeUriCreator.Create(syncInfo.ServerUri);
            var fileName = CreateScriptFileName(syncInfo, upgradeDbData.DefaultUpgradeDefinition);
            var httpRequestData = new HttpRequestData(
                serverUploadUri,
                syncInfo.ServerCredential,
                syncInfo.Certificate);
            // An existing file of the same name is replaced; names differ by second-resolution
            // timestamp.
            var file = tempFolder.CreateFileAsync(fileName, replaceExisting : true).Result;

            // ReadScript later deserializes the saved reply with this same serializer, so the
            // server's response must be in its format.
            var packageGenerator = new NetworkDataSerializer();
            try
            {
                using (var httpClient = _httpCommunication.CreateNetworkClient(httpRequestData))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        packageGenerator.Serialize(memoryStream, upgradeSynchronizationRequest);
                        var uploadContent = new NetworkClientStreamContent(memoryStream) { ContentType = "text/xml" };
                        // Serialize leaves the position at the end; rewinding makes the stream
                        // wrapped by uploadContent start at its first byte.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        using (
                            var responseMessage =
                                httpClient.PostAsync(
                                    httpRequestData.Address,
                                    uploadContent,
                                    syncInfo.CancellationTokenSource.Token).Result)
                        {
                            responseMessage.EnsureSuccessStatusCode();
                            using (var responseStream = responseMessage.AsStreamForReadAsync().Result)
                            {
                                using (var scriptFileStream = file.OpenStreamForWriteAsync().Result)
                                {
                                    // Cancelling the token stops the copy with an
                                    // OperationCanceledException, and the finally block then
                                    // deletes the partial temp file.
                                    CopyStream(responseStream, scriptFileStream, syncInfo.CancellationTokenSource.Token);
                                }
                            }
                        }
                    }
                }

                // The script reaches upgradeScriptsFolder only after it is fully written, so a
                // listing under the same lock never sees a half-downloaded file.
                lock (scriptsFolderSyncKey)
                {
                    file.CopyAsync(upgradeScriptsFolder, fileName).Wait();
                }
            }
            finally
            {
                // The temp copy is removed on success and on failure alike.
                file.DeleteAsync().Wait();
            }

            LogMessageWithUpgradeData("Download upgrade scripts finished.", upgradeDbData);
        }

        protected virtual void OnDatabaseUpgraded()
        {
            // Copying the delegate to a local first keeps a concurrent unsubscribe from turning it
            // null between the check and the call.
            var handler = DatabaseUpgraded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnDatabaseUpgrading()
        {
            // Same local-copy pattern as OnDatabaseUpgraded.
            var handler = DatabaseUpgrading;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Writes one line for the default definition with the message as prefix, then one line per
        /// custom definition; DefaultUpgradeDefinition must not be null.
        /// </summary>
        private static void LogMessageWithUpgradeData(string message, UpgradeDbData upgradeDbData)
        {
            message += string.Format(
                " Db version: {0} Db BugFix version: {1}",
                upgradeDbData.DefaultUpgradeDefinition.FeDbVersion,
                upgradeDbData.DefaultUpgradeDefinition.BugFixVersion);
            ClientLogger.LogNotice(message);

            foreach (var customUpgradeDefinition in upgradeDbData.CustomUpgradeDefinitions)
            {
                ClientLogger.LogNotice(
                    string.Format(
                        "Custom SyncDefinition:{0} Db version: {1} Db BugFix version: {2}",
                        customUpgradeDefinition.SyncDefinition,
                        customUpgradeDefinition.FeDbVersion,
                        customUpgradeDefinition.BugFixVersion));
            }
        }

        /// <summary>
        /// Reads until Read returns 0, so an empty input writes nothing; cancellation is tested
        /// after each read and before that chunk is written.
        /// </summary>
        private static void CopyStream(
            Stream input,
            Stream output,
            CancellationToken cancellationToken)
        {
            var buffer = new byte[BufferSize];
            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                output.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// The second-resolution local timestamp keeps names unique unless two downloads for the
        /// same versions, user and mode start within one second.
        /// </summary>
        private static string CreateScriptFileName(SyncInfo syncInfo, UpgradeDefinition upgradeDefinition)
        {
            var currentDate = DateTime.Now.ToString("yyyyMMddHHmmss");
            return string.Format(
                ScriptFilePattern,
                upgradeDefinition.FeDbVersion,
                '_',
                upgradeDefinition.BugFixVersion,
                '_',
                syncInfo.UserId,
                '_',
                syncInfo.SyncMode,
                currentDate,
                ".dat");
        }

        /// <summary>
        /// Reads the entire file into an UpgradeResponse; the stream is closed before the result is
        /// returned.
        /// </summary>
        private UpgradeResponse ReadScript(IFile upgradeScript)
        {
            var packageDataGenerator = new NetworkDataSerializer();
            UpgradeResponse upgradeResponse;
            using (var stream = upgradeScript.OpenStreamForReadAsync().Result)
            {
                upgradeResponse = packageDataGenerator.Deserialize<UpgradeResponse>(stream);
            }

            return upgradeResponse;
        }

        /// <summary>
        /// Runs an upgrade only when it is not yet applied and either has no check script or its
        /// check script returns 1.
        /// </summary>
        private void ExecuteUpgrade(
            IDatabaseTransaction transaction,
            IDatabaseConnection databaseConnection,
            Upgrade upgrade,
            Dictionary<string, UpgradeDefinition> upgradeDefinitions)
        {
            if (UpgradeWasNotExecuted(upgrade, upgradeDefinitions))
            {
                // A blank or whitespace check script skips the check, so the upgrade runs on the
                // version test alone.
                if (string.IsNullOrWhiteSpace(upgrade.CheckScript)
                    || ExecuteUpgradeCheckScript(databaseConnection, upgrade))
                {
                    ClientLogger.LogNotice(
                        "Execution upgrade script version:{0} bugFixVersion:{1} started.",
                        upgrade.DbVersion.HasValue ? upgrade.DbVersion.Value.ToString() : "N/A",
                        upgrade.DbBugFixVersion.HasValue ? upgrade.DbBugFixVersion.Value.ToString() : "N/A");

                    ExecuteAsScript(transaction, upgrade.Script);

                    ClientLogger.LogNotice(
                        "Execution upgrade script version:{0} bugFixVersion:{1} finished.",
                        upgrade.DbVersion.HasValue ? upgrade.DbVersion.Value.ToString() : "N/A",
                        upgrade.DbBugFixVersion.HasValue ? upgrade.DbBugFixVersion.Value.ToString() : "N/A");
                }
            }
        }

        /// <summary>
        /// Splits on a CRLF followed by optional tabs or spaces and a ';', so "A\r\n;\r\nB" runs
        /// "A" and then "\r\nB", while "A; B" on one line stays a single statement; blank pieces
        /// are skipped.
        /// </summary>
        private void ExecuteAsScript(IDatabaseTransaction transaction, string statement)
        {
            if (statement.Contains(";"))
            {
                var statementArray = System.Text.RegularExpressions.Regex.Split(statement, @"\r\n[\t ]*;");

                foreach (var sqlStatement in statementArray)
                {
                    if (!string.IsNullOrEmpty(sqlStatement.Trim()))
                    {
                        using (var command = transaction.CreateCommand())
                        {
                            command.CommandText = sqlStatement;
                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                // The failing statement is logged with the exception and then
                                // rethrown, which makes ExecuteWithinTransaction roll back.
                                ClientLogger.LogNotice(string.Format("Exception: {0} Statement: {1}", e, sqlStatement));
                                throw;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a scalar of exactly 1 counts as true; null, 0 or any other value skips the upgrade.
        /// </summary>
        private bool ExecuteUpgradeCheckScript(IDatabaseConnection databaseConnection, Upgrade upgrade)
        {
            // The check runs on the connection directly, not through the upgrade transaction.
            var executeUpgradeCheckScript = databaseConnection.ExecuteScalar<int?>(upgrade.CheckScript) == 1;
            ClientLogger.LogNotice(
                "Execution upgrade check script version:{0} bugFixVersion:{1} return:{2}:.",
                upgrade.DbVersion.HasValue ? upgrade.DbVersion.Value.ToString() : "N/A",
                upgrade.DbBugFixVersion.HasValue ? upgrade.DbBugFixVersion.Value.ToString() : "N/A",
                executeUpgradeCheckScript);
            return executeUpgradeCheckScript;
        }

        /// <summary>
        /// Commits only if the action finishes; any exception rolls back and is rethrown unchanged.
        /// </summary>
        private void ExecuteWithinTransaction(
            IDatabaseConnection databaseConnection,
            Action<IDatabaseTransaction> action)
        {
            var transaction = databaseConnection.BeginTransaction();
            try
            {
                action(transaction);
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Returns true when the sync definition has no stored row or the upgrade has no DbVersion;
        /// with stored 5/2, an upgrade 6/any runs, 5/3 runs, while 5/2, 5/none and 4/9 are skipped.
        /// </summary>
        private bool UpgradeWasNotExecuted(Upgrade upgrade, Dictionary<string, UpgradeDefinition> upgradeDefinitions)
        {
            var result = true;
            if (upgradeDefinitions.ContainsKey(upgrade.SyncDefinition))
            {
                var existingUpgradeDefinition = upgradeDefinitions[upgrade.SyncDefinition];
                if (upgrade.DbVersion.HasValue)
                {
                    result = UpgradeScriptWasNotExecuted(existingUpgradeDefinition.FeDbVersion, upgrade.DbVersion.Value)
                             || BugFixScriptWasNotExecuted(
                                 existingUpgradeDefinition,
                                 upgrade.DbVersion.Value,
                                 upgrade.DbBugFixVersion);
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Strictly greater, so an equal version falls through to the bug-fix test.
        /// </summary>
        private bool UpgradeScriptWasNotExecuted(int currentDbVersion, int upgradeDbVersion)
        {
            return upgradeDbVersion > currentDbVersion;
        }

        /// <summary>
        /// True only when the bug-fix version is set, the main version equals the stored one and
        /// the bug-fix version exceeds the stored bug-fix version.
        /// </summary>
        private bool BugFixScriptWasNotExecuted(
            UpgradeDefinition upgradeDefinition,
            int upgradeDbVersion,
            int? upgradeBugFixDbVersion)
        {
            return upgradeBugFixDbVersion.HasValue
                   && upgradeDbVersion == upgradeDefinition.FeDbVersion
                   && upgradeBugFixDbVersion > upgradeDefinition.BugFixVersion;
        }

        #endregion Methods
    }
}
