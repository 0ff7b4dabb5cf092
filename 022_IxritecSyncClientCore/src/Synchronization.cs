/*
 * Runs a client-side synchronization against a server and prepares and applies its local packages.
 * Start creates the working subfolders, snapshots the sync definitions and upgrade data into XML
 * files, and authenticates, waiting while the server reports too many connections. It then uploads
 * pending packages, downloads upgrade scripts and a download package, and acknowledges the end.
 * CreateUploadPackage and ProcessDownloadPackage work on the local database and folders without a
 * server session. One lock object per folder or data file is shared with the collaborators, and
 * _isrunning under _syncKey lets one Start run at a time. Cancel reads _isCanceled,
 * _currentSyncInfo and _currentSessionId from another thread while Start runs, and _returnCode
 * marks the current phase so a failure is reported with that phase's code.
 */
using Ixritec.Sync.Client.Core.Downloading;
using Ixritec.Sync.Client.Core.Downloading.PackageProcessing;
using Ixritec.Sync.Client.Core.ClientDatabase;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.HttpCommunication;
using Ixritec.Sync.Client.Core.SynchronizationBeginning;
using Ixritec.Sync.Client.Core.SynchronizationEnding;
using Ixritec.Sync.Client.Core.ThreadSleeping;
using Ixritec.Sync.Client.Core.Uploading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Client.Core.SyncDefinitionsGetting;
using Ixritec.Sync.Client.Core.SyncTableFieldsGetting;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.Client.Core.SyncTablesGetting.StatementBuilding;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting.BeginDownload;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data.Converting;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting.EndDownload;
using Ixritec.Sync.Client.Core.EventRunning.EventScriptGetting;
using Ixritec.Sync.Client.Core.Uploading.UploadTablesCleaning;
using Ixritec.Sync.Client.Core.Uploading.PackageCreating;
using Ixritec.Sync.Client.Core.Uploading.FileWriting;
using Ixritec.Sync.Client.Core.Uploading.FileWriting.DataGetting;
using Ixritec.Sync.Client.Core.Uploading.FileWriting.DataGetting.StatementBuilding;
using Ixritec.Sync.Client.Core.Uploading.FileWriting.DataSource;
using Ixritec.Sync.Client.Core.Uploading.UploadFileGetting;
using Ixritec.Sync.DataReading;
using Ixritec.Sync.DataReading.SyncTablesStoring;
using Ixritec.Sync.DataWriting;
using Ixritec.Sync.DataWriting.DataRowConverting;
using Ixritec.Sync.DataWriting.XmlWriting;
using System.Net;
using Ixritec.Sync.Client.Core.Uploading.FileSending.UriCreating;
using Ixritec.Sync.Client.Core.Uploading.FileSending;
using Ixritec.Sync.Client.Core.Downloading.UriCreating;
using Ixritec.Sync.Client.Core.SynchronizationBeginning.UriCreating;
using Ixritec.Sync.Client.Core.SynchronizationBeginning.RequestCreating;
using Ixritec.Sync.Client.Core.SynchronizationEnding.UriCreating;
using Ixritec.Sync.Client.Core.Canceling;
using Ixritec.Sync.Client.Core.Logging;
using Ixritec.Sync.Client.Core.Canceling.UriCreating;
using Ixritec.Sync.Core.DatabaseUpgrading;
using Ixritec.Sync.Core.DatabaseUpgrading.UriCreating;
using Ixritec.Sync.Core.DatabaseUpgrading.UpgradeDbDataGetting;
using Ixritec.Sync.DataCommon.Compression;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core
{
    /// <summary>
    /// Public entry point that ties the collaborators together. The run-level state in the fields
    /// is reused by later calls on the same instance.
    /// </summary>
    public class Synchronization : ISynchronization
    {
        /// <summary>
        /// Root subfolder under the working folder; every other folder constant below is created
        /// beneath it by GetSubFolder.
        /// </summary>
        private const string SyncFolder = "Synchronization";

        private const string LogFolder = "Log";
        private const string UploadPackagesFolder = "UploadPackages";
        private const string DownloadPackagesFolder = "DownloadPackages";
        private const string UpgradeScriptsFolder = "UpgradeScripts";
        private const string DataFolder = "Data";
        private const string TempFolder = "Temp";
        /// <summary>
        /// Both XML snapshots live in the Data subfolder and are rewritten whole each time they are
        /// saved.
        /// </summary>
        private const string SyncDefinitionFileName = "SyncDefinition.xml";
        private const string UpgradeDbDataFileName = "UpgradeDbData.xml";
        /// <summary>
        /// Assigned to SyncDefinitions.Default on every read and every save, so whatever Default
        /// was stored or returned by the database is replaced by this value.
        /// </summary>
        private const string DefaultSyncDefinition = "SD_default";

        /// <summary>
        /// Collaborators are either passed in whole by the light constructor or built by the full
        /// constructor; none is null-checked here.
        /// </summary>
        private readonly IDatabaseConnectionFactory _databaseConnectionFactory;
        private readonly IDownloader _downloader;
        private readonly ISynchronizationEnder _synchronizationEnder;
        private readonly ISynchronizationInitiator _synchronizationInitiator;
        private readonly IUploader _uploader;
        private readonly IThreadSleeper _threadSleeper;
        private readonly ISyncDefinitionGeter _syncDefinitionGeter;
        private readonly IUploadPackageCreator _uploadPackageCreator;
        private readonly IDownloadPackageProcessor _downloadPackageProcessor;
        private readonly ICanceler _canceler;
        private readonly IFolder _workingFolder;
        private readonly LogLevel _logLevel;

        private readonly IDatabaseUpgrader _databaseUpgrader;
        private readonly IUpgradeDbDataGetter _upgradeDbDataGetter;

        /// <summary>
        /// Guards only the _isrunning check-and-set in Start, so two overlapping Start calls cannot
        /// both proceed.
        /// </summary>
        private readonly object _syncKey = new object();

        /// <summary>
        /// These lock objects are also handed to the uploader, downloader, package creator,
        /// processor and upgrader, so everyone touching a given folder serializes on the same
        /// object.
        /// </summary>
        private readonly object _uploadSyncKey = new object();
        private readonly object _downloadSyncKey = new object();
        private readonly object _upgradeScriptsSyncKey = new object();
        private readonly object _definitionSyncKey = new object();
        /// <summary>
        /// Serializes reads and writes of UpgradeDbData.xml, just as _definitionSyncKey does for
        /// SyncDefinition.xml.
        /// </summary>
        private readonly object _upgradeVersionSyncKey = new object();

        /// <summary>
        /// 100 = NetworkCommunicationException in Synchronization
        /// 101 = AuthenticationFailure
        /// 102 = Server conflict
        /// 200 = upload ex
        /// 300 = Download ex
        /// 400 = while download: Database ex
        /// 600 = while upgrade scripts download ex
        /// 900 = maintenance
        /// </summary>
        private int _returnCode = CoreReturnCode.Success;

        /// <summary>
        /// Set during Start and cleared in its finally block; Cancel reads them from another thread
        /// to cancel the token and to send a server-side cancel for the open session.
        /// </summary>
        private SyncInfo _currentSyncInfo;
        private Guid? _currentSessionId;
        private bool _isCanceled = false;
        private bool _isrunning = false;
        /// <summary>
        /// Assigned only by the full constructor; the light constructor leaves it null.
        /// </summary>
        ICompressionStream _compressionStream;

        /// <summary>
        /// All events are raised synchronously on the thread that reaches the step. In the parallel
        /// manual branch, Downloading, Downloaded, DatabaseUpgrading and DatabaseUpgraded are
        /// raised from thread-pool threads.
        /// </summary>
        public event EventHandler SynchronizationBeginning;
        public event EventHandler SynchronizationBeginned;

        public event EventHandler Uploading;
        public event EventHandler Uploaded;
        public event EventHandler<SyncUploadPackageEventArgs> UploadingPackageFailed;
        public event EventHandler<SyncUploadPackageEventArgs> PackageUploaded;

        public event EventHandler Downloading;
        public event EventHandler Downloaded;

        /// <summary>
        /// Raised once when the first begin response says the server is busy, before the retry loop
        /// starts.
        /// </summary>
        public event EventHandler AddedToWaitQueue;

        public event EventHandler UpgradeScriptDownloading;
        public event EventHandler UpgradeScriptDownloaded;

        public event EventHandler DatabaseUpgrading;
        public event EventHandler DatabaseUpgraded;

        // light version constructor
        public Synchronization(
            IDatabaseConnectionFactory databaseConnectionFactory,
            ISynchronizationInitiator synchronizationInitiator,
            IUploader uploader,
            IDownloader downloader,
            ISynchronizationEnder synchronizationEnder,
            IThreadSleeper threadSleeper,
            ISyncDefinitionGeter syncDefinitionGeter,
            IUploadPackageCreator uploadPackageCreator,
            IDownloadPackageProcessor downloadPackageProcessor,
            ICanceler canceler,
            IDatabaseUpgrader databaseUpgrader,
            IUpgradeDbDataGetter upgradeDbDataGetter,
            IFolder workingFolder,
            LogLevel logLevel)
        {
            // Stores every dependency as given. This is the constructor to use when each
            // collaborator, such as the thread sleeper, must be replaced.
            _databaseConnectionFactory = databaseConnectionFactory;
            _synchronizationInitiator = synchronizationInitiator;
            _uploader = uploader;
            _downloader = downloader;
            _synchronizationEnder = synchronizationEnder;
            _threadSleeper = threadSleeper;
            _syncDefinitionGeter = syncDefinitionGeter;
            _workingFolder = workingFolder;
            _uploadPackageCreator = uploadPackageCreator;
            _downloadPackageProcessor = downloadPackageProcessor;
            _canceler = canceler;
            _logLevel = logLevel;
            _databaseUpgrader = databaseUpgrader;
            _upgradeDbDataGetter = upgradeDbDataGetter;

            // Both flags start false so the first Start call is not treated as canceled or already
            // running.
            _isCanceled = false;
            _isrunning = false;
        }

        // full version constructor
        public Synchronization(
           IBufferedStreamFactory bufferedStreamFactory,
           IDatabaseConnectionFactory databaseConnectionFactory,
           IHttpCommunication httpCommunication,
           ICompressionStream compressionStream,
           IFolder workingFolder,
           LogLevel logLevel
           )
        {
            // Builds the whole collaborator graph from the six inputs. Each HTTP-facing
            // collaborator gets the same httpCommunication instance.
            _databaseConnectionFactory = databaseConnectionFactory;
            _isCanceled = false;

            // Begin, upload, download, end and cancel all go through the shared httpCommunication,
            // so its configuration applies to every request of a run.
            _synchronizationInitiator = new SynchronizationInitiator(new BeginSynchronizationRequestFactory(), new BeginSynchronizationUriCreator(), httpCommunication);
            _uploader = new Uploader(new UploadFileGetter(), new UploadFileSender(new UploadUriCreator(), httpCommunication));
            _downloader = new Downloader(bufferedStreamFactory, new DownloadUriCreator(), httpCommunication, compressionStream);
            // Builds the download pipeline. Begin, data and end events are gathered from the
            // package, then executed through a transaction command executor, and each getter gets
            // its own EventScriptGetter.
            _downloadPackageProcessor = new DownloadPackageProcessor(new DownloadEventsGetter(new SyncTablesGetter(new SyncTablesStatementBuilder()),
                new BeginDownloadEventsGetter(new EventScriptGetter()), new DownloadDataEventsGetter(new SyncTableStoreFactory(), new SyncRowsReaderFactory(), new DownloadDataConvertor(new EventScriptGetter(), new SyncTableFieldsGetter())),
                new EndDownloadEventsGetter(new EventScriptGetter())), new TransactionCommandsExecutor(new DbCommandLifetimeManager(), new TransactionDbCommandFactory()));

            // The ender sends the final acknowledgement; ProceedWithCreatedSession calls it only
            // after the work finished.
            _synchronizationEnder = new SynchronizationEnder(new AckUriCreator(), httpCommunication);
            _threadSleeper = new ThreadSleeper();
            _syncDefinitionGeter = new SyncDefinitionGeter(databaseConnectionFactory);
            // Builds the upload pipeline. Rows are read from the sync tables, converted and
            // written as XML, then packaged with the compression stream, executed in a
            // transaction, and the upload tables are cleaned.
            _uploadPackageCreator = new UploadPackageCreator(
                new UploadPackageFactory(
                    new UploadFileGetter(), compressionStream),
                new UploadFileWriter(
                    new UploadDataSourceFactory(
                        new SyncTablesGetter(
                            new SyncTablesStatementBuilder()), new UploadDataGetter(
                            new DataRowsStatementBuilder(), new DataRowConverter())),
                            new DataWriter<SyncClientTable>(new DataXmlWriterFactory()))
                            ,new TransactionCommandsExecutor(new DbCommandLifetimeManager(), new TransactionDbCommandFactory())
                            , new UploadTablesCleaner(new SyncTablesGetter(new SyncTablesStatementBuilder())));
            _canceler = new Canceler(new CancelUriCreator(), httpCommunication);
            _compressionStream = compressionStream;
            // Created before the upgrader because the upgrader receives this same instance, so
            // both read upgrade data the same way.
            _upgradeDbDataGetter = new UpgradeDbDataGetter(databaseConnectionFactory);
            _databaseUpgrader = new DatabaseUpgrader(new UpgradeUriCreator(), httpCommunication, databaseConnectionFactory, _upgradeDbDataGetter);

            _logLevel = logLevel;
            _workingFolder = workingFolder;
            _isrunning = false;
        }

        /// <summary>
        /// Calling this has a side effect: it creates the Synchronization and Log folders if they
        /// do not yet exist.
        /// </summary>
        public IFolder GetLogFolder()
        {
            IFolder syncFolder = GetSubFolder(_workingFolder, SyncFolder);
            return GetSubFolder(syncFolder, LogFolder);
        }

        /// <summary>
        /// Builds an upload package from the local database without contacting the server. It
        /// resets the cancel flag, snapshots the definitions and, if allowUpgrade is set, the
        /// upgrade data, then asks the package creator to write into UploadPackages.
        /// </summary>
        public void CreateUploadPackage(string connectionString, string key, SyncMode syncMode, bool allowUpgrade = true)
        {
            _isCanceled = false;
            IFolder syncFolder = GetSubFolder(_workingFolder, SyncFolder);

            IFolder logFolder = GetSubFolder(syncFolder, LogFolder);
            IFolder dataFolder = GetSubFolder(syncFolder, DataFolder);
            IFolder uploadPackageFolder;
            // The folder lookup and create runs under the upload lock, as every other access to
            // UploadPackages does in this class.
            lock (_uploadSyncKey)
            {
                uploadPackageFolder = GetSubFolder(syncFolder, UploadPackagesFolder);
            }
            IFolder tempFolder = GetSubFolder(syncFolder, TempFolder);

            // The logger is initialized per operation and closed in the finally block, so log
            // calls made outside one of these operations may find it closed.
            ClientLogger.Initialize(logFolder, _logLevel);
            try
            {
                SyncDefinitions syncDefinitions = SaveSyncDefinitions(dataFolder, connectionString, key);

                if (allowUpgrade)
                {
                    // Upgrade data is derived from the definitions just saved, so it has to come
                    // after SaveSyncDefinitions.
                    SaveUpgradeDbData(dataFolder, connectionString, key, syncDefinitions);
                }

                using (IDatabaseConnection databaseConnection = _databaseConnectionFactory.Create(connectionString, key))
                {
                    ClientLogger.LogNotice("Database connection created with connection string: " + connectionString);

                    lock (_uploadSyncKey)
                    {
                        // The creator receives the lock it already runs under. Monitor locks are
                        // reentrant, so it can lock _uploadSyncKey again on this thread without
                        // blocking.
                        _uploadPackageCreator.Create(uploadPackageFolder, tempFolder, databaseConnection, syncMode, _uploadSyncKey);
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLogger.LogError("Error while creating database connection and upload package: " + ex.Message, ex);
                // The error is logged and then passed on to the caller; the finally block still
                // closes the logger.
                throw ex;
            }
            finally
            {
                ClientLogger.Close();
            }
        }

        /// <summary>
        /// Runs one full synchronization and returns its result. Failures inside the session flow
        /// become a SyncResult, while validation and definition-saving errors are thrown to the
        /// caller. A call made while another Start is running returns SynchronizationRunning at
        /// once.
        /// </summary>
        public SyncResult Start(SyncInfo syncInfo, bool resetCancelToken = false, bool allowUpgrade = true)
        {
            SyncResult result = null;

            bool running = false;

            // Check and set happen together under _syncKey, so only one caller sees _isrunning
            // false and gets running = true.
            lock (_syncKey)
            {
                if (!_isrunning)
                {
                    running = true;
                    _isrunning = true;
                }
            }

            if (running)
            {
                try
                {
                    // For non-full modes a Cancel issued earlier stays in force unless
                    // resetCancelToken is true. Example: after Cancel, a ManualNormal start with
                    // resetCancelToken false raises SynchronizationBeginning, skips the server and
                    // returns Canceled.
                    if (syncInfo.SyncMode == SyncMode.Full || resetCancelToken)
                    {
                        _isCanceled = false;
                    }

                    IFolder syncFolder = GetSubFolder(_workingFolder, SyncFolder);

                    IFolder logFolder = GetSubFolder(syncFolder, LogFolder);
                    IFolder dataFolder = GetSubFolder(syncFolder, DataFolder);

                    IFolder uploadPackageFolder;
                    lock (_uploadSyncKey)
                    {
                        uploadPackageFolder = GetSubFolder(syncFolder, UploadPackagesFolder);
                    }

                    IFolder downloadPackageFolder;
                    lock (_downloadSyncKey)
                    {
                        downloadPackageFolder = GetSubFolder(syncFolder, DownloadPackagesFolder);
                        // Leftover full-sync download packages are deleted before each run, while
                        // other download packages stay for ProcessDownloadPackage.
                        CleanFullDownloadPackages(downloadPackageFolder);
                    }

                    IFolder upgradeScriptsFolder;
                    lock (_upgradeScriptsSyncKey)
                    {
                        upgradeScriptsFolder = GetSubFolder(syncFolder, UpgradeScriptsFolder);
                    }

                    IFolder tempFolder = GetSubFolder(syncFolder, TempFolder);

                    ClientLogger.Initialize(logFolder, _logLevel);
                    ClientLogger.LogNotice("Synchronization started.");
                    ClientLogger.LogNotice("SyncParameter name: {0} value: {1}", "ConnectionString", syncInfo.ConnectionString);
                    ClientLogger.LogNotice("SyncParameter name: {0} value: {1}", "ServerUri", syncInfo.ServerUri);
                    ClientLogger.LogNotice("SyncParameter name: {0} value: {1}", "SyncMode", syncInfo.SyncMode);
                    ClientLogger.LogNotice("SyncParameter name: {0} value: {1}", "UserId", syncInfo.UserId);

                    // Published before any server call so Cancel can reach the run's
                    // CancellationTokenSource.
                    _currentSyncInfo = syncInfo;

                    // Only a full sync refreshes the definition and upgrade snapshots here. Other
                    // modes read the files written by an earlier full sync, CreateUploadPackage or
                    // ProcessDownloadPackage.
                    if (syncInfo.SyncMode == SyncMode.Full)
                    {
                        SyncDefinitions syncDefinitions = SaveSyncDefinitions(dataFolder, syncInfo.ConnectionString,
                            syncInfo.Key);

                        if (allowUpgrade)
                        {
                            SaveUpgradeDbData(dataFolder, syncInfo.ConnectionString, syncInfo.Key, syncDefinitions);
                        }
                    }

                    // These checks and AddSyncDefinitionToSyncInfo run outside the inner try, so
                    // their ArgumentException propagates out of Start instead of becoming a
                    // SyncResult.
                    MakeSureSyncInfoContainsMandatoryValues(syncInfo);
                    // Reads the definitions back from SyncDefinition.xml and copies them into
                    // syncInfo, so the begin request carries the default and any custom
                    // definitions.
                    AddSyncDefinitionToSyncInfo(syncInfo, dataFolder);

                    try
                    {
                        // Phase marker. Any exception before the upload step is reported with this
                        // code, and a NetworkCommunicationException is mapped by HTTP status only
                        // while it is still set.
                        _returnCode = CoreReturnCode.SynchronizationBeginningFailure;
                        InvokeEvent(SynchronizationBeginning);
                        if (!_isCanceled)
                        {
                            ClientLogger.LogNotice("Authentication started.");
                            ClientLogger.LogNotice("Authentication request started.");
                            BeginSynchronizationResponse beginSynchronizationResponse =
                                _synchronizationInitiator.Initiate(syncInfo, null);
                            ClientLogger.LogNotice("Authentication request finished.");

                            // Entered only when the server reports it is busy and the run is not
                            // canceled. The loop retries until the server accepts or Cancel sets
                            // _isCanceled.
                            if (beginSynchronizationResponse.TooManyParalelConnections && !_isCanceled)
                            {
                                // RetryTime is in seconds and the sleeper takes milliseconds, so a
                                // RetryTime of 5 gives a 5000 ms wait.
                                int multiplicationConstant = 1000;
                                
                                ClientLogger.LogNotice("Synchronization server is busy. Synchronization is added to wait queue.");
                                InvokeEvent(AddedToWaitQueue);

                                while (beginSynchronizationResponse.TooManyParalelConnections && !_isCanceled)
                                {
                                    // The cast to int drops any fraction, so a RetryTime of 2.7
                                    // would wait 2 seconds.
                                    int retryTime = (int)beginSynchronizationResponse.RetryTime;
                                    int miliseconds = retryTime * multiplicationConstant;

                                    ClientLogger.LogNotice("Synchronization server is busy. Synchronization will wait for {0} seconds.", retryTime);
                                    // Cancel calls _threadSleeper.Cancel and sets _isCanceled; the
                                    // loop condition checks the flag after the next begin
                                    // response.
                                    _threadSleeper.Sleep(miliseconds);

                                    ClientLogger.LogNotice("Authentication request started. SesionId: {0}", beginSynchronizationResponse.SessionId);
                                    // Retries pass the SessionId from the previous response,
                                    // whereas the first request passed null.
                                    beginSynchronizationResponse =  _synchronizationInitiator.Initiate(syncInfo, beginSynchronizationResponse.SessionId);
                                    ClientLogger.LogNotice("Authentication request finished. SesionId: {0}", beginSynchronizationResponse.SessionId);
                                }
                            }

                            LogAuthenticationResult(beginSynchronizationResponse);

                            // Reached also when the loop ended because of cancellation. In that
                            // case the later _isCanceled check still turns the result into
                            // Canceled.
                            result = ProceedAfterBeginSynchronization(
                                    beginSynchronizationResponse,
                                    syncInfo,
                                    uploadPackageFolder,
                                    downloadPackageFolder,
                                    upgradeScriptsFolder,
                                    tempFolder,
                                    dataFolder,
                                    logFolder,
                                    allowUpgrade);
                        }
                    }
                    catch (AggregateException agexUg)
                    {
                        // An AggregateException comes from the blocking Wait on the parallel
                        // download and upgrade tasks. Only the first inner exception is reported,
                        // and it is attached only when it is a NetworkCommunicationException.
                        NetworkCommunicationException ncexUg = agexUg.InnerException as NetworkCommunicationException;
                        if (ncexUg != null)
                        {
                            result = new SyncResult(_returnCode, _currentSessionId,
                                agexUg.InnerException.ToString(), ncexUg);
                        }
                        else
                        {
                            result = new SyncResult(_returnCode, _currentSessionId,
                                agexUg.InnerException.ToString(), null);
                        }
                    }
                    catch (NetworkCommunicationException ex)
                    {
                        // While the run is still beginning, the HTTP status decides the result
                        // code, for example 409 becomes ServerConflict. In any later phase the
                        // phase's _returnCode is kept.
                        if (_returnCode == CoreReturnCode.SynchronizationBeginningFailure)
                        {
                            result = GetResultBasedOnHttExceptionWhenBeginningSynchronization(ex);
                        }
                        else
                        {
                            result = new SyncResult(_returnCode, _currentSessionId,
                                    ex.ToString(), ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is reported with the code of the phase that was
                        // running, such as UploadFailure or DownloadFailure.
                        result = new SyncResult(_returnCode, _currentSessionId,
                                    ex.ToString(), null);
                    }
                    finally
                    {
                        // Cleared on every outcome, so a late Cancel does not cancel the token or
                        // send a server cancel for a finished run.
                        _currentSessionId = null;
                        _currentSyncInfo = null;
                    }

                    // Cancellation overrides whatever the run produced, even a success. Because
                    // _currentSessionId was already cleared, the Canceled result carries no
                    // session id.
                    if (_isCanceled || result == null)
                    {
                        // We have to cancel the work manualy
                        result = new SyncResult(CoreReturnCode.Canceled, _currentSessionId, null, null);
                    }

                    // A result counts as failed here when it has details; an authentication
                    // failure carries the server's AuthenticationError text.
                    if (!string.IsNullOrWhiteSpace(result.ReturnCodeDetails))
                    {
                        ClientLogger.LogError(result.ReturnCodeDetails);
                        ClientLogger.LogNotice("Synchronization failed.");
                    }
                    else
                    {
                        ClientLogger.LogNotice("Synchronization successful.");
                    }

                    ClientLogger.LogNotice("Synchronization finished result:{0} details:{1}",
                        result.ReturnCode, result.ReturnCodeDetails);
                }
                finally
                {
                    // Always releases the running flag, also when validation threw, so the next
                    // Start can proceed.
                    ClientLogger.Close();

                    lock (_syncKey)
                    {
                        _isrunning = false;
                    }
                }
            }
            else
            {
                // The id read here belongs to the run that is in progress and may still be null if
                // that run has no session yet.
                result = new SyncResult(CoreReturnCode.SynchronizationRunning, _currentSessionId, null, null);
            }

            return result;
        }

        /// <summary>
        /// Applies downloaded packages to the local database. If allowUpgrade is set, the database
        /// is upgraded first, then the packages are processed, and finally both snapshots are
        /// rewritten from the database's new state. Exceptions propagate after the logger is
        /// closed.
        /// </summary>
        public void ProcessDownloadPackage(string connectionString, string key, bool allowUpgrade = true, bool isFullSync = false)
        {
            IFolder syncFolder = GetSubFolder(_workingFolder, SyncFolder);

            IFolder logFolder = GetSubFolder(syncFolder, LogFolder);
            IFolder dataFolder = GetSubFolder(syncFolder, DataFolder);
            IFolder downloadPackagesFolder;
            lock (_downloadSyncKey)
            {
                downloadPackagesFolder = GetSubFolder(syncFolder, DownloadPackagesFolder);
            }

            IFolder uploadPackagesFolder;
            lock (_uploadSyncKey)
            {
                uploadPackagesFolder = GetSubFolder(syncFolder, UploadPackagesFolder);
            }

            IFolder upgradeScriptsFolder;
            lock (_upgradeScriptsSyncKey)
            {
                upgradeScriptsFolder = GetSubFolder(syncFolder, UpgradeScriptsFolder);
            }

            ClientLogger.Initialize(logFolder, _logLevel);
            try
            {
                // The upgrade must come before processing, because the packages are applied to the
                // database schema the upgrade produces.
                if (allowUpgrade)
                {
                    UpgradeSyncDatabase(upgradeScriptsFolder, connectionString, key);
                }

                SyncDefinitions syncDefinitions;
                using (IDatabaseConnection databaseConnection = _databaseConnectionFactory.Create(connectionString, key))
                {
                    // The processor gets all three folders with their lock objects, so it can move
                    // or remove files in each while this class's other methods lock the same
                    // objects.
                    _downloadPackageProcessor.Process(downloadPackagesFolder, uploadPackagesFolder, upgradeScriptsFolder, databaseConnection, _downloadSyncKey, _uploadSyncKey, _upgradeScriptsSyncKey, DefaultSyncDefinition, isFullSync);
                }

                // Saved after processing, so the snapshot reflects definitions that the packages
                // may have changed.
                syncDefinitions = SaveSyncDefinitions(dataFolder, connectionString, key);

                if (allowUpgrade)
                {
                    SaveUpgradeDbData(dataFolder, connectionString, key, syncDefinitions);
                }

            }
            finally
            {
                ClientLogger.Close();
            }
        }

        /// <summary>
        /// Reports pending download packages: any .xml file whose name lacks "_Full_". For example
        /// "p_ManualNormal_1.xml" counts, while "p_Full_1.xml" does not.
        /// </summary>
        public bool ExistsNotProcessedDownloadPackage()
        {
            lock (_downloadSyncKey)
            {
                IFolder syncFolder = GetSubFolder(_workingFolder, SyncFolder);
                IFolder testFolder = GetSubFolder(syncFolder, DownloadPackagesFolder);
                // Blocks on the async listing; the whole check runs under the download lock so the
                // processor cannot change the folder in between.
                IFile[] xmlFiles = testFolder.GetFilesAsync(CancellationToken.None, ".xml").Result;

                return xmlFiles.Any(x => !x.Name.Contains("_" + SyncMode.Full.ToString() + "_"));
            }
        }

        /// <summary>
        /// Classifies the pending upload packages. Files without a gzip header are deleted as a
        /// side effect before counting.
        /// </summary>
        public ExistUploadPackages ExistsNotProcessedUploadPackage()
        {
            lock (_uploadSyncKey)
            {
                ExistUploadPackages noUploadPackage = ExistUploadPackages.No;
                IFolder syncFolder = GetSubFolder(_workingFolder, SyncFolder);
                IFolder testFolder = GetSubFolder(syncFolder, UploadPackagesFolder);
                // Only .zip files are considered; other files in the folder are ignored by this
                // check.
                IFile[] zipFiles = testFolder.GetFilesAsync(CancellationToken.None, ".zip").Result;
                zipFiles = CheckAndRemoveCorruptedUploadPackages(zipFiles);
                if (zipFiles.Any())
                {
                    // LeastOneNormal is returned when any package passes IsNormalSync. AllUploadOnly is
                    // returned only when none does.
                    noUploadPackage = zipFiles.Any(IsNormalSync)
                        ? ExistUploadPackages.LeastOneNormal : ExistUploadPackages.AllUploadOnly;
                }

                return noUploadPackage;
            }
        }

        /// <summary>
        /// Returns true when any remaining valid package was created in an automatic mode. This
        /// check also deletes any file without a gzip header.
        /// </summary>
        public bool ExistsNotProcessedAutomaticUploadPackage()
        {
            lock (_uploadSyncKey)
            {
                bool noAutomaticUploadPackage = false;
                IFolder syncFolder = GetSubFolder(_workingFolder, SyncFolder);
                IFolder testFolder = GetSubFolder(syncFolder, UploadPackagesFolder);
                IFile[] zipFiles = testFolder.GetFilesAsync(CancellationToken.None, ".zip").Result;
                zipFiles = CheckAndRemoveCorruptedUploadPackages(zipFiles);
                if (zipFiles.Any())
                {
                    // GetSyncMode parses each file name, so a valid gzip file whose name lacks a
                    // SyncMode segment makes this call throw.
                    noAutomaticUploadPackage = zipFiles.Any(IsAutomaticSync);
                }

                return noAutomaticUploadPackage;
            }
        }

        /// <summary>
        /// Decides from the mode in the file name whether the package was made in a normal mode,
        /// either automatic or manual, as opposed to upload-only or full.
        /// </summary>
        private bool IsNormalSync(IFile packageFile)
        {
            SyncMode package = GetSyncMode(packageFile);
            return package == SyncMode.AutomaticNormal || package == SyncMode.ManualNormal;
        }

        private bool IsAutomaticSync(IFile packageFile)
        {
            SyncMode package = GetSyncMode(packageFile);
            return package == SyncMode.AutomaticNormal || package == SyncMode.AutomaticUploadOnly;
        }

        /// <summary>
        /// Meant to be called from another thread while Start runs. It sets the flag, cancels the
        /// run's token, cancels the sleeper and, if a session exists, tells the server.
        /// </summary>
        public void Cancel()
        {
            // Later calls do nothing until Start or CreateUploadPackage resets the flag.
            if (!_isCanceled)
            {
                _isCanceled = true;

                // The shared fields are copied to locals once, because Start's finally block may
                // null them at any moment on its own thread.
                var currentSyncInfo = _currentSyncInfo;
                if (currentSyncInfo != null)
                {
                    ClientLogger.LogNotice("Cancel started");

                    currentSyncInfo.CancellationTokenSource.Cancel();
                }

                // Called even when no run is active, so it also ends the busy-server wait in
                // Start.
                _threadSleeper.Cancel();

                var sesionId = _currentSessionId;
                if (currentSyncInfo != null && sesionId != null)
                {
                    ClientLogger.LogNotice("Send cancel request started");

                    // The server cancel is sent only after a session was created, that is after
                    // ProceedAfterBeginSynchronization stored _currentSessionId.
                    _canceler.Cancel(sesionId.Value, currentSyncInfo);

                    ClientLogger.LogNotice("Send cancel request finished");
                }

                if (currentSyncInfo != null)
                {
                    ClientLogger.LogNotice("Cancel finished");
                }
            }
        }

        /// <summary>
        /// Loads SyncDefinition.xml and copies the default into syncInfo. If the file is missing
        /// and Default stays empty, ThrowIfEmpty throws with the message "SyncDefinition".
        /// </summary>
        private void AddSyncDefinitionToSyncInfo(SyncInfo syncInfo, IFolder dataFolder)
        {
            SyncDefinitions syncDefinitions = GetSyncDefinitions(dataFolder);
            syncInfo.SyncDefinition = syncDefinitions.Default;
            ThrowIfEmpty(syncInfo.SyncDefinition, "SyncDefinition");
            ClientLogger.LogNotice("SyncDefinition: {0}", syncInfo.SyncDefinition);

            AddCustomSyncDefinitionsToSyncInfo(syncInfo, syncDefinitions.Custom);
        }

        /// <summary>
        /// Joins the custom definition names with ';' into one parameter, for example ["A", "B"]
        /// becomes "A;B". An existing value is overwritten, and a null or empty array leaves
        /// Parameters untouched.
        /// </summary>
        private void AddCustomSyncDefinitionsToSyncInfo(SyncInfo syncInfo, string[] customSyncDefinitions)
        {
            if (customSyncDefinitions != null && customSyncDefinitions.Any())
            {
                string definitions = string.Join(';'.ToString(), customSyncDefinitions);

                if (syncInfo.Parameters.ContainsKey("CustomSyncDefinitions"))
                {
                    syncInfo.Parameters["CustomSyncDefinitions"] = definitions;
                }
                else
                {
                    syncInfo.Parameters.Add("CustomSyncDefinitions", definitions);
                }

                ClientLogger.LogNotice("CustomSyncDefinitions: {0}", definitions);
            }
        }

        private static void LogAuthenticationResult(BeginSynchronizationResponse beginSynchronizationResponse)
        {
            if (beginSynchronizationResponse.WasSessionCreated)
            {
                ClientLogger.LogNotice("Authentication successful.");
            }
            else
            {
                ClientLogger.LogNotice("Authentication error: " + beginSynchronizationResponse.AuthenticationError);
            }
        }

        /// <summary>
        /// Each missing or empty value throws an ArgumentException whose message is the field name,
        /// for example "ServerUri".
        /// </summary>
        private static void MakeSureSyncInfoContainsMandatoryValues(SyncInfo syncInfo)
        {
            ThrowIfEmpty(syncInfo.ConnectionString, "ConnectionString");
            ThrowIfEmpty(syncInfo.ServerUri, "ServerUri");
            ThrowIfEmpty(syncInfo.UserId, "UserId");
        }

        private static void ThrowIfEmpty(string value, string valueName)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(valueName);
            }
        }

        private void InvokeEvent(EventHandler eventHandler)
        {
            InvokeEvent(eventHandler, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the given handler on the current thread with this instance as sender; a null
        /// handler means no subscribers and nothing happens.
        /// </summary>
        private void InvokeEvent(EventHandler eventToInvoke, EventArgs eventArgs)
        {
            if (eventToInvoke != null)
            {
                eventToInvoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Turns the begin response into a result. With a session it runs the upload and download
        /// work; without one it returns AuthenticationFailure with the server's error text.
        /// </summary>
        private SyncResult ProceedAfterBeginSynchronization(
            BeginSynchronizationResponse beginSynchronizationResponse,
            SyncInfo syncInfo,
            IFolder uploadPackagesFolder,
            IFolder downloadPackageFolder,
            IFolder upgradeScriptsFolder,
            IFolder tempFolder,
            IFolder dataFolder,
            IFolder logFolder,
            bool allowUpgrade)
        {
            SyncResult result;
            if (beginSynchronizationResponse.WasSessionCreated)
            {
                // Stored before any work starts so Cancel can send a server-side cancel for this
                // session.
                _currentSessionId = beginSynchronizationResponse.SessionId;
                result = ProceedWithCreatedSession(
                    beginSynchronizationResponse.SessionId,
                    syncInfo,
                    uploadPackagesFolder,
                    downloadPackageFolder,
                    upgradeScriptsFolder,
                    tempFolder,
                    dataFolder,
                    logFolder,
                    allowUpgrade);
            }
            else
            {
                // _currentSessionId is still null here, because it is only assigned in the branch
                // above and Start clears it after each run.
                result = new SyncResult((int)BeginSynchronizationResultType.AuthenticationFailure, _currentSessionId,
                    beginSynchronizationResponse.AuthenticationError, null);
            }

            return result;
        }

        /// <summary>
        /// Runs the session phases in order: upload, clear upgrade scripts, download scripts, then
        /// download, with the database upgrade in parallel for manual modes. The end
        /// acknowledgement follows only on success. The returned result is always Success; failures
        /// leave by exception and Start turns them into results.
        /// </summary>
        private SyncResult ProceedWithCreatedSession(
            Guid sessionId,
            SyncInfo syncInfo,
            IFolder uploadPackagesFolder,
            IFolder downloadPackageFolder,
            IFolder upgradeScriptsFolder,
            IFolder tempFolder,
            IFolder dataFolder,
            IFolder logFolder,
            bool allowUpgrade)
        {
            SyncResult result = new SyncResult((int)SyncResultType.Success, sessionId, null, null);
            bool failedRequest = false;
            InvokeEvent(SynchronizationBeginned);

            // This stays Failure unless every step finished without throwing. The finally block
            // sends the end acknowledgement only on Success.
            SyncResultType endSyncMode = SyncResultType.Failure;
            try
            {
                // Full sync skips upload, so local pending uploads are neither sent nor removed in
                // that mode.
                if (IsNotFullSync(syncInfo.SyncMode))
                {
                    _returnCode = CoreReturnCode.UploadFailure;
                    Upload(sessionId, syncInfo, uploadPackagesFolder);
                }

                // Scripts from earlier runs are removed before new ones are downloaded, so the
                // upgrade below only sees this session's scripts.
                lock (_upgradeScriptsSyncKey)
                {
                    CleanFolder(upgradeScriptsFolder);
                }

                // Upload-only modes stop after upload; no scripts or packages are downloaded.
                if (IsNotUploadOnlySync(syncInfo.SyncMode))
                {
                    if (allowUpgrade)
                    {
                        _returnCode = CoreReturnCode.DownloadUpgradeScriptFailure;
                        DownloadUpgradeScripts(sessionId, syncInfo, upgradeScriptsFolder, tempFolder, dataFolder);
                    }

                    _returnCode = CoreReturnCode.DownloadFailure;
                    // Automatic modes, or any run without upgrade, download sequentially only.
                    // Manual modes with upgrade also upgrade the database in parallel, using the
                    // scripts just downloaded.
                    if (IsAutomaticSync(syncInfo.SyncMode) || !allowUpgrade)
                    {
                        Download(sessionId, syncInfo, downloadPackageFolder, tempFolder, logFolder);
                    }
                    else
                    {
                        // Written from inside the download task; it stays null if that task failed
                        // or had not returned when the other task failed.
                        string downloadPackageFileName = null;
                        try
                        {
                            Task.WhenAll(
                                Task.Run(() => downloadPackageFileName = Download(sessionId, syncInfo, downloadPackageFolder, tempFolder, logFolder)),
                                Task.Run(() => UpgradeSyncDatabase(upgradeScriptsFolder, syncInfo.ConnectionString, syncInfo.Key))).Wait();
                        }
                        catch
                        {
                            // If either task fails, the package that did finish downloading is
                            // deleted, so ExistsNotProcessedDownloadPackage will not report it.
                            if (!string.IsNullOrEmpty(downloadPackageFileName))
                            {
                                lock (_downloadSyncKey)
                                {
                                    downloadPackageFolder
                                        .GetFileAsync(downloadPackageFileName, new CancellationToken(false)).Result
                                        .DeleteAsync(new CancellationToken(false));
                                }
                            }

                            // Wait wraps task failures in an AggregateException, which passes the
                            // NetworkCommunicationException catch below and is handled by Start's
                            // AggregateException catch.
                            throw;
                        }
                    }
                }

                // Reached only when every step finished without an exception. A canceled run also
                // gets here, because the steps skip their work when _isCanceled is set.
                endSyncMode = SyncResultType.Success;
            }
            catch (NetworkCommunicationException ex)
            {
                // Only this exception type skips the finally block's end step: no folder deletion
                // and no acknowledgement.
                ClientLogger.LogError(ex.ToString());
                failedRequest = true;
                throw;
            }
            finally
            {
                if (!failedRequest)
                {
                    try
                    {
                        if (_isCanceled)
                        {
                            // On cancel the whole download folder is removed. The server is told
                            // Failure only if the work itself had finished.
                            downloadPackageFolder.DeleteAsync(new CancellationToken(false)).Wait();
                            if (endSyncMode == SyncResultType.Success)
                            {
                                _synchronizationEnder.End(sessionId.ToString(), syncInfo, SyncResultType.Failure);
                            }
                        }
                        else
                        {
                            // A failed run sends no acknowledgement at all; only a finished run
                            // reports Success.
                            if (endSyncMode == SyncResultType.Success)
                            {
                                _synchronizationEnder.End(sessionId.ToString(), syncInfo, endSyncMode);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while ending after successful work is reported as
                        // SynchronizationEndingFailure. If the work had already failed, the phase
                        // code from before is kept.
                        ClientLogger.LogError(ex.ToString());
                        if (endSyncMode == SyncResultType.Success)
                        {
                            _returnCode = CoreReturnCode.SynchronizationEndingFailure;
                        }

                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Treats both automatic modes (normal and upload-only) as automatic. Used to choose
        /// download-only handling.
        /// </summary>
        private bool IsAutomaticSync(SyncMode syncMode)
        {
            return syncMode == SyncMode.AutomaticNormal || syncMode == SyncMode.AutomaticUploadOnly;
        }

        /// <summary>
        /// Full is the only mode that skips upload.
        /// </summary>
        private static bool IsNotFullSync(SyncMode syncMode)
        {
            return syncMode != SyncMode.Full;
        }

        /// <summary>
        /// Forwards the uploader's per-package events to this class's events for the length of the
        /// call. The finally block unsubscribes, so later runs do not forward twice.
        /// </summary>
        private void Upload(Guid sessionId, SyncInfo syncInfo, IFolder uploadPackagesFolder)
        {
            if (!_isCanceled)
            {
                InvokeEvent(Uploading);

                try
                {
                    _uploader.PackageUploaded += HandleOnPackageUploaded;
                    _uploader.UploadingPackageFailed += HandleOnUploadingPackageFailed;
                    // The uploader receives _uploadSyncKey so it locks the same object as
                    // CreateUploadPackage and the existence checks.
                    _uploader.Upload(syncInfo, sessionId, uploadPackagesFolder, _uploadSyncKey);
                }
                finally
                {
                    _uploader.PackageUploaded -= HandleOnPackageUploaded;
                    _uploader.UploadingPackageFailed -= HandleOnUploadingPackageFailed;
                }

                InvokeEvent(Uploaded);
            }
        }

        /// <summary>
        /// Both upload-only modes, automatic and manual, skip the download phase.
        /// </summary>
        private static bool IsNotUploadOnlySync(SyncMode syncMode)
        {
            return syncMode != SyncMode.AutomaticUploadOnly && syncMode != SyncMode.ManualUploadOnly;
        }

        /// <summary>
        /// Returns the downloader's file name, or null when the run is already canceled and nothing
        /// is downloaded.
        /// </summary>
        private string Download(Guid sessionId, SyncInfo syncInfo, IFolder downloadPackageFolder, IFolder tempFolder, IFolder logFolder)
        {
            string fileName = null;
            if (!_isCanceled)
            {
                InvokeEvent(Downloading);
                fileName = _downloader.Download(syncInfo, sessionId, downloadPackageFolder, tempFolder, logFolder, _downloadSyncKey);
                InvokeEvent(Downloaded);
            }

            return fileName;
        }

        /// <summary>
        /// Downloads upgrade scripts only when UpgradeDbData.xml exists in the Data folder. Without
        /// that snapshot the step is skipped silently and no events are raised.
        /// </summary>
        private void DownloadUpgradeScripts(Guid sessionId, SyncInfo syncInfo, IFolder upgradeScriptsFolder, IFolder tempFolder, IFolder dataFolder)
        {
            if (!_isCanceled)
            {
                UpgradeDbData upgradeDbData = GetUpgradeDbData(dataFolder);
                if (upgradeDbData != null)
                {
                    InvokeEvent(UpgradeScriptDownloading);
                    _databaseUpgrader.DownloadScripts(syncInfo, sessionId, upgradeScriptsFolder, tempFolder,
                        _upgradeScriptsSyncKey, upgradeDbData);
                    InvokeEvent(UpgradeScriptDownloaded);
                }
            }
        }

        /// <summary>
        /// Maps a begin-phase network error to a result code. 409 becomes ServerConflict and 503
        /// becomes Maintenance. 500, any other status and a missing status give CanNotSendRequest.
        /// </summary>
        private SyncResult GetResultBasedOnHttExceptionWhenBeginningSynchronization(NetworkCommunicationException ex)
        {
            string errorDetails = ex.ToString();
            SyncResult result = new SyncResult(
                                (int)BeginSynchronizationResultType.CanNotSendRequest,
                                 _currentSessionId,
                                 errorDetails,
                                 ex);

            if (ex.HttpStatusCode.HasValue)
            {
                switch (ex.HttpStatusCode.Value)
                {
                    case (int)HttpStatusCode.InternalServerError:
                        result = new SyncResult(
                            (int)BeginSynchronizationResultType.CanNotSendRequest,
                             _currentSessionId,
                             errorDetails,
                             ex);
                        break;
                    case (int)HttpStatusCode.Conflict:
                        result = new SyncResult(
                            (int)BeginSynchronizationResultType.ServerConflict,
                             _currentSessionId,
                             errorDetails,
                             ex);
                        break;
                    case (int)HttpStatusCode.ServiceUnavailable:
                        result = new SyncResult(
                            (int)BeginSynchronizationResultType.Maintenance,
                             _currentSessionId,
                             errorDetails,
                             ex);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a subfolder or creates it if it does not exist, blocking on both async calls. Every
        /// lookup of the upload, download and upgrade-scripts folders runs under that folder's
        /// lock.
        /// </summary>
        private IFolder GetSubFolder(IFolder root, string folderName)
        {
            IFolder userFolder = root.TryGetFolderAsync(folderName, CancellationToken.None).Result;
            if (userFolder == null)
            {
                userFolder = root.CreateFolderAsync(folderName, CancellationToken.None).Result;
            }

            return userFolder;
        }

        /// <summary>
        /// Relays the uploader's failure event with the same args, so subscribers see this instance
        /// as the sender.
        /// </summary>
        private void HandleOnUploadingPackageFailed(object sender, SyncUploadPackageEventArgs e)
        {
            InvokeEvent(UploadingPackageFailed, e);
        }

        private void HandleOnPackageUploaded(object sender, SyncUploadPackageEventArgs e)
        {
            InvokeEvent(PackageUploaded, e);
        }

        /// <summary>
        /// Overload for the package events, with the same null check as the plain EventHandler
        /// version.
        /// </summary>
        private void InvokeEvent(EventHandler<SyncUploadPackageEventArgs> eventToInvoke, SyncUploadPackageEventArgs eventArgs)
        {
            if (eventToInvoke != null)
            {
                eventToInvoke(this, eventArgs);
            }
        }

        /// <summary>
        /// The mode is the second '_'-separated part of the file name, for example
        /// "pkg_ManualNormal_42.zip" gives ManualNormal. A name with fewer parts or an unknown mode
        /// throws.
        /// </summary>
        private SyncMode GetSyncMode(IFile uploadPackageFile)
        {
            string[] nameParts = uploadPackageFile.Name.Split('_');
            return (SyncMode)Enum.Parse(typeof(SyncMode), nameParts[1]);
        }

        /// <summary>
        /// A missing file gives a freshly created SyncDefinitions. A file that exists is
        /// deserialized and its Default is forced to DefaultSyncDefinition.
        /// </summary>
        private SyncDefinitions GetSyncDefinitions(IFolder dataFolder)
        {
            SyncDefinitions syncDefinitions = new SyncDefinitions();

            lock (_definitionSyncKey)
            {
                var file = dataFolder.TryGetFileAsync(SyncDefinitionFileName, CancellationToken.None).Result;
                if (file != null)
                {
                    using (var fileStream = file.OpenStreamForReadAsync(CancellationToken.None).Result)
                    {
                        syncDefinitions = new NetworkDataSerializer().Deserialize<SyncDefinitions>(fileStream);
                        syncDefinitions.Default = DefaultSyncDefinition;
                    }
                }
            }

            return syncDefinitions;
        }

        /// <summary>
        /// Queries the database for the current definitions, overrides Default and writes them to
        /// SyncDefinition.xml. The same object is returned so SaveUpgradeDbData can use it without
        /// reading the file back.
        /// </summary>
        private SyncDefinitions SaveSyncDefinitions(IFolder dataFolder, string connectionString, string key)
        {
            SyncDefinitions syncDefinitions;
            lock (_definitionSyncKey)
            {
                // The file is created and its write stream opened before the database query, all
                // under the definitions lock.
                using (var fileStream = dataFolder.CreateFileAsync(SyncDefinitionFileName, true, CancellationToken.None).Result.OpenStreamForWriteAsync(CancellationToken.None).Result)
                {
                    syncDefinitions = _syncDefinitionGeter.GetSyncDefinition(connectionString, key);
                    syncDefinitions.Default = DefaultSyncDefinition;

                    new NetworkDataSerializer().Serialize(fileStream, syncDefinitions);
                }
            }
            return syncDefinitions;
        }

        /// <summary>
        /// Returns null when UpgradeDbData.xml is absent, which DownloadUpgradeScripts takes as no
        /// upgrade data.
        /// </summary>
        private UpgradeDbData GetUpgradeDbData(IFolder dataFolder)
        {
            UpgradeDbData upgradeDbData = null;

            lock (_upgradeVersionSyncKey)
            {
                var file = dataFolder.TryGetFileAsync(UpgradeDbDataFileName, CancellationToken.None).Result;
                if (file != null)
                {
                    using (var fileStream = file.OpenStreamForReadAsync(CancellationToken.None).Result)
                    {
                        upgradeDbData = new NetworkDataSerializer().Deserialize<UpgradeDbData>(fileStream);
                    }
                }
            }

            return upgradeDbData;
        }

        /// <summary>
        /// Asks the upgrade data getter for data derived from the database and the given
        /// definitions, and writes it to UpgradeDbData.xml under its own lock.
        /// </summary>
        private void SaveUpgradeDbData(IFolder dataFolder, string connectionString, string key, SyncDefinitions syncDefinitions)
        {
            lock (_upgradeVersionSyncKey)
            {
                using (var fileStream = dataFolder.CreateFileAsync(UpgradeDbDataFileName, true, CancellationToken.None).Result.OpenStreamForWriteAsync(CancellationToken.None).Result)
                {
                    var upgradeDbData = _upgradeDbDataGetter.GetUpgradeDbData(connectionString, key, syncDefinitions);
                    new NetworkDataSerializer().Serialize(fileStream, upgradeDbData);
                }
            }
        }

        /// <summary>
        /// Keeps packages that start with a gzip header and starts deletion of all others. An empty
        /// input returns an empty array.
        /// </summary>
        private IFile[] CheckAndRemoveCorruptedUploadPackages(IFile[] uploadPackages)
        {
            List<IFile> validPackages = new List<IFile>();
            foreach (var uploadPackage in uploadPackages)
            {
                if (CompressionRepository.IsGZipHeader(uploadPackage))
                {
                    validPackages.Add(uploadPackage);
                }
                else
                {
                    uploadPackage.DeleteAsync(CancellationToken.None);
                }
            }
            return validPackages.ToArray();
        }

        /// <summary>
        /// Forwards the upgrader's events for the length of the call and unsubscribes in finally.
        /// The upgrader receives _upgradeScriptsSyncKey to guard the scripts folder.
        /// </summary>
        private void UpgradeSyncDatabase(IFolder upgradeScriptsFolder, string connectionString, string key)
        {
            try
            {
                _databaseUpgrader.DatabaseUpgrading += HandleOnDatabaseUpgrading;
                _databaseUpgrader.DatabaseUpgraded += HandleOnDatabaseUpgraded;

                _databaseUpgrader.UpgradeDatabase(upgradeScriptsFolder, connectionString, key, _upgradeScriptsSyncKey);
            }
            finally
            {
                _databaseUpgrader.DatabaseUpgrading -= HandleOnDatabaseUpgrading;
                _databaseUpgrader.DatabaseUpgraded -= HandleOnDatabaseUpgraded;
            }
        }

        private void HandleOnDatabaseUpgrading(object sender, EventArgs e)
        {
            InvokeEvent(DatabaseUpgrading);
        }

        private void HandleOnDatabaseUpgraded(object sender, EventArgs e)
        {
            InvokeEvent(DatabaseUpgraded);
        }

        /// <summary>
        /// Deletes every file whose name contains "Full" anywhere. This is looser than the "_Full_"
        /// test in ExistsNotProcessedDownloadPackage.
        /// </summary>
        private void CleanFullDownloadPackages(IFolder downloadPackageFolder)
        {
            foreach (var file in downloadPackageFolder.GetFilesAsync(new CancellationToken(false)).Result)
            {
                if (file.Name.Contains(SyncMode.Full.ToString()))
                {
                    file.DeleteAsync(new CancellationToken(false)).Wait();
                }
            }
        }

        /// <summary>
        /// Deletes each file that GetFilesAsync lists in the folder, waiting for each deletion
        /// before the next.
        /// </summary>
        private void CleanFolder(IFolder fFolder)
        {
            foreach (var file in fFolder.GetFilesAsync(new CancellationToken(false)).Result)
            {
                file.DeleteAsync(new CancellationToken(false)).Wait();
            }
        }
    }
}
