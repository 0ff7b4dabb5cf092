/*
 * Runs client data and blob synchronization on Android as one shared object per process, started
 * by Intents for foreground syncs, background syncs, download-package processing, single blob
 * uploads, cancellation and status queries. Each entry point creates the Synchronization and Temp
 * folders under the app's external files directory and rebuilds the Synchronization object through
 * InitSynchronization. It then builds an AndroidSyncInfo from the intent or from values saved
 * earlier in the "AndroidSync" shared preferences, and runs the blocking work on the thread pool.
 * Progress and results go out as explicit broadcasts. _syncLock guards the running-actions counter
 * and the single background sync task, and the service stops itself once no action, background
 * task or blob background work is left.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using AndroidX.Work;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.Sync.Client.Core;
using Ixritec.Sync.Client.Core.ClientDatabase;
using Ixritec.Sync.CommonImplementations.Compression;
using Ixritec.Sync.Client.Core.Downloading;
using Ixritec.Sync.Client.Core.Uploading;
using Ixritec.Sync.Client.MonoAndroid;
using Ixritec.Sync.Contract;
using Ixritec.Sync.Client.MonoAndroid.ClientDatabase;
using Ixritec.Sync.Client.MonoAndroid.HttpCommunication;
using Java.Security;
using DalleZo.Core.Implementations.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Interfaces.Database;
using DalleZo.Core.Implementations.Android.IO;
using DalleZo.Core.Interfaces.IO;
using DalleZo.AndroidServices.Core;
using Android.Net.Wifi;
using Ixritec.Sync.Client.MonoAndroid.SyncInfoCreating;
using AndroidSyncService.SyncInfoCreating;
using Newtonsoft.Json.Linq;
using Android.Content.PM;
using System.Security.Cryptography;
using Exception = System.Exception;
using Android.Preferences;
using DalleZo.Core.Implementations.Logging;
using System.Net;
using REMUI.Android.Lib.Infrastructure;
using ClientSyncService = Ixritec.Sync.Client.MonoAndroid.SyncService;

namespace AndroidSyncService
{
    /// <summary>
    /// Init must run before any entry point, because every path uses the application context, the
    /// broadcast sender and the blob background synchronizer that Init sets up. Foreground runs
    /// (Synchronize) first stop and wait for background work. Background runs
    /// (SynchronizeBackground, ProcessUploadPackages) never start a second background task while
    /// one is recorded.
    /// </summary>
    public class AndroidSync
    {
        public static readonly string AndroidSyncUserSessionIdKey = "AndroidSyncUserSessionId";

        /// <summary>
        /// Name of the private preferences file shared by every Save/Get helper and by
        /// SyncInfoCreator.CreateAsync. It holds the mobile-connection flags, the upgrade flag,
        /// debug mode, connection data saved by AndroidSyncInfo.SaveAsync and the last data-error
        /// details.
        /// </summary>
        public const string AndroidSyncSharedPreferencesName = "AndroidSync";

        private static AndroidSync _instance;
        /// <summary>
        /// Set once by Init. Later Init calls skip setup and only refresh _service.
        /// </summary>
        private bool _isInit;

        private Context _context;
        /// <summary>
        /// May stay null when Init is given no service. Foreground start/stop and StopSelf are then
        /// skipped rather than failing.
        /// </summary>
        private Service _service;
        /// <summary>
        /// Guards _runningActions, _backgroundSyncTask and the one-time wake/wifi lock creation, so
        /// that each stop-self decision reads a consistent set of these values.
        /// </summary>
        private readonly object _syncLock;
        /// <summary>
        /// Holds back RemoveSharedPreferencesAsync while BackgroundUploadBlob creates and saves its
        /// sync info, so stored connection values are not cleared halfway through a save.
        /// </summary>
        private readonly SemaphoreSlim _sharedPreferencesSemaphore;
        private readonly AndroidNetworkConnectivity _androidNetworkConnectivity;
        /// <summary>
        /// Lock used only around writes of _isSyncRunning. Readers take a plain snapshot.
        /// </summary>
        private readonly object _syncRunningSyncLock;

        /// <summary>
        /// Passed unchanged to both BlobSynchronization and BlobBackgroundSynchronization as their
        /// exception list of blob file names.
        /// </summary>
        private string[] _exceptionalBlobListe;

        private ExplicitBroadcastSender _explicitBroadcastSender;

        private Synchronization _synchronization;
        private BlobBackgroundSynchronization _blobBackgroundSynchronization;

        /// <summary>
        /// Stored by RememberPrivateKey at the start of each foreground run so the certificate's
        /// private key object stays referenced by this long-lived instance.
        /// </summary>
        private IPrivateKey privateKey;
        /// <summary>
        /// Raised by CancelSynchronization and reset at the start of Synchronize.
        /// StartSynchronization, UploadBlobs and DownloadBlobs check it between steps and skip the
        /// remaining work once it is set.
        /// </summary>
        private bool _isCancelled;
        /// <summary>
        /// Replaced with a new source by every StartSynchronization. It stays null until the first
        /// foreground run, and after that it is never set back to null, so CancelDownloadBlobs then
        /// cancels whichever source was created last.
        /// </summary>
        private CancellationTokenSource _downloadUploadBlobsCancellationToken;
        /// <summary>
        /// Set by StopBackground/StopBackgroundAsync and cleared by ContinueBackground. The
        /// background paths start network work only while it is false.
        /// </summary>
        private bool _isStopped;
        /// <summary>
        /// Non-null while a background ExecuteSynchronization runs. It is assigned only when null
        /// under _syncLock and reset by RunBackgroundSyncTask, so at most one background data sync
        /// runs at a time.
        /// </summary>
        private Task _backgroundSyncTask;

        /// <summary>
        /// Count of entry points currently inside a StartAction/EndAction pair. Zero is one of the
        /// conditions for stopping the service.
        /// </summary>
        private int _runningActions;

        /// <summary>
        /// True between StartForegroundService and StopForegroundService, so stopping is attempted
        /// only after a start actually happened.
        /// </summary>
        private bool _isForegroundServiceStarted;
        /// <summary>
        /// Makes StartAction create and acquire _wakeLock and _wifiLock on its first call only.
        /// Later actions reuse the held locks until DisposeLock releases them.
        /// </summary>
        private bool _isLockInitialized;

        /// <summary>
        /// Binary semaphore that lets only one ProcessUploadPackages body run at a time. Later
        /// callers wait asynchronously instead of being dropped.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim;
        /// <summary>
        /// Makes SendSyncEndBroadcast deliver its end broadcasts only once per run. The first
        /// failure or result to report wins, and later reports in the same run are dropped.
        /// </summary>
        private bool _isEndBroadcastSent;
        /// <summary>
        /// Reported by SendIsSynchronizationRunningBroadcast. Foreground, download-package and
        /// background-processing paths set it around their work.
        /// </summary>
        private bool _isSyncRunning;
        private PowerManager.WakeLock _wakeLock;
        private WifiManager.WifiLock _wifiLock;
        /// <summary>
        /// Set and cleared by the Uploading/Uploaded handlers attached only during
        /// ExecuteSynchronization, and reported by
        /// SendIsBackgroundSynchronizationUploadRunningBroadcast.
        /// </summary>
        private bool _isBackgroundSynchronizationUploadRunning;
        /// <summary>
        /// Separate store used for the server password value. Sync info saving/loading and
        /// RemoveSharedPreferencesAsync use it together with the preference keys.
        /// </summary>
        private readonly SecurityKeysHandler _securityKeysHandler;

        /// <summary>
        /// Private so that Instance is the only way to get an object. No Android context exists
        /// yet, so everything that needs one is deferred to Init.
        /// </summary>
        private AndroidSync()
        {
            _syncLock = new object();
            _sharedPreferencesSemaphore = new SemaphoreSlim(1);
            _runningActions = 0;

            // The one file name handed to both blob synchronizers as their exception list.
            _exceptionalBlobListe = new string[] { ".nomedia" };

            _semaphoreSlim = new SemaphoreSlim(1);
            _runningActions = 0;

            _syncRunningSyncLock = new object();
            _isLockInitialized = false;

            _androidNetworkConnectivity = new AndroidNetworkConnectivity();
            _securityKeysHandler = new SecurityKeysHandler();
        }

        /// <summary>
        /// Gets the instance (singleton)
        /// </summary>
        public static AndroidSync Instance
        {
            get
            {
                // Creates the instance on first read. Later reads return the same object for the
                // life of the process.
                if (_instance == null)
                {
                    _instance = new AndroidSync();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Stores the application context rather than the caller's context, so the process-wide
        /// object keeps no reference to a short-lived component. Blob background synchronization is
        /// built once, with its event handlers wired to status broadcasts and to the idle stop
        /// check.
        /// </summary>
        public void Init(Context context, Service service)
        {
            if (!_isInit)
            {
                ClientSyncService.Logger.LogNotice("Init started");

                _context = context.ApplicationContext;
                _isInit = true;

                // Built from the caller's context as passed, not from the application context
                // stored above.
                _explicitBroadcastSender = new ExplicitBroadcastSender(context);

                // The null check keeps the five event handlers from being attached a second time
                // if setup ever reruns.
                if (_blobBackgroundSynchronization == null)
                {
                    _blobBackgroundSynchronization = CreateBlobBackgroundSynchronization();
                    _blobBackgroundSynchronization.AllBackgroundActionFinished += BlobBackgroundSynchronizationOnAllBackgroundActionFinished;
                    _blobBackgroundSynchronization.DownloadBlobsFailed += BlobBackgroundSynchronizationOnDownloadBlobsFailed;
                    _blobBackgroundSynchronization.DownloadBlobsSuccessful += BlobBackgroundSynchronizationOnDownloadBlobsSuccessful;
                    _blobBackgroundSynchronization.UploadBlobsFailed += BlobBackgroundSynchronizationOnUploadBlobsFailed;
                    _blobBackgroundSynchronization.UploadBlobsSuccessful += BlobBackgroundSynchronizationOnUploadBlobsSuccessful;
                }

                ClientSyncService.Logger.LogNotice("Init ended");
            }

            // A null argument keeps the service from an earlier call, so code paths that have no
            // service at hand do not erase the one already known.
            _service = service ?? _service;
        }

        /// <summary>
        /// Foreground synchronization. It clears stored connection data, stops and waits for all
        /// background work, then runs StartSynchronization on the thread pool and resumes
        /// background work afterwards. Being async void, it reports every failure as an end
        /// broadcast instead of throwing to the caller. A missing notificationDescription maps to
        /// MandatoryParametersMissing, a SyncInfoCreatingException keeps its own code, and anything
        /// else becomes UnknownError or, with a null intent, SynServiceKilled.
        /// </summary>
        public async void Synchronize(Intent intent, bool onlyDownloadBlobs)
        {
            ISyncInfoCreator syncInfoCreator;
            bool executeUpgrade;

            try
            {
                // Reset before anything else so that a failure in this run can still send its end
                // broadcast even if the previous run already sent one.
                _isEndBroadcastSent = false;
                // Cancels the blob transfers of an earlier foreground run, if one left a token
                // source. false suppresses the canceled broadcast when there is nothing to cancel.
                CancelDownloadBlobs(false);
                ClientSyncService.Logger.LogNotice("Synchronize started");
                SetIsSyncRunning(true);

                // GetExternalFilesDir(null) is the app-specific external root. The layout built
                // here is <root>/Synchronization/Temp, and the Temp folder feeds the SQLite
                // connection factory.
                var packageFolder = _context.GetExternalFilesDir(null).AbsolutePath;
                var folder = Path.Combine(packageFolder, "Synchronization");
                CreateFolder(folder);
                var tempFolder = Path.Combine(folder, "Temp");
                CreateFolder(tempFolder);

                // Throws ArgumentException when the extra is missing or empty. The
                // ArgumentException catch below turns that into MandatoryParametersMissing with
                // the extra's name in the details.
                string notificationDescription = TryGetStringExtra(intent, "notificationDescription");

                executeUpgrade = intent.GetBooleanExtra("executeUpgrade", false);

                // Started before the long-running work so the service runs as a foreground service
                // for the whole sync. It is skipped when no Service was passed to Init.
                StartForegroundService(notificationDescription);
                syncInfoCreator = new SyncInfoCreator(_context, onlyDownloadBlobs, false);
                
                // Removes the stored connection data and both mobile-connection flags. Until a
                // background call saves the flags again, ProcessUploadPackages finds neither flag
                // and skips both its data and blob branches.
                await RemoveSharedPreferencesAsync();
                
                SaveAllowExecuteUpgrade(executeUpgrade);
                _isCancelled = false;

                // Stops blob background transfers and the background sync and waits for all of
                // them, because InitSynchronization below replaces the _synchronization field that
                // a running background task still uses.
                await StopAndWaitForBackgroundSynchronizationAsync();
                // Replaces _synchronization with a fresh instance. This must follow the wait above
                // so that no background task is still subscribed to or running on the old one.
                InitSynchronization(tempFolder, packageFolder);

                // Sync info creation and StartSynchronization block on Wait calls, so they run on
                // a pool thread. Exceptions they throw come back through the await into the
                // catches below.
                await Task.Run(() =>
                {
                    AndroidSyncInfo syncInfo = syncInfoCreator.Create(intent);
                    StartSynchronization(syncInfo, intent, onlyDownloadBlobs, executeUpgrade);
                });

                // Reached only when nothing escaped StartSynchronization. After a failure
                // _isStopped stays true and blob background work stays paused until some later
                // call resumes it.
                ContinueBackgroundSynchronization();

                ClientSyncService.Logger.LogNotice("Synchronize finished");
            }
             
            catch (SyncInfoCreatingException exception)
            {
                ClientSyncService.Logger.LogNotice("Synchronize failed: {0}", exception.ToString());
                SendSyncEndBroadcast(false, exception.ReturnCode, exception.ReturnDetails);
            }

            catch (ArgumentException argumentException)
            {
                ClientSyncService.Logger.LogNotice("Synchronize failed: {0}", argumentException.ToString());
                SendSyncEndBroadcast(false, AndroidReturnCode.MandatoryParametersMissing, argumentException.ToString());
            }

            catch (Exception exception)
            {
                ClientSyncService.Logger.LogNotice("Synchronize failed: {0}", exception.ToString());

                // With a null intent, the first intent access throws. That case is reported as
                // SynServiceKilled instead of UnknownError, with a fixed message.
                if (intent == null)
                {
                    SendSyncEndBroadcast(false, AndroidReturnCode.SynServiceKilled, "SynService killed.");
                }
                else
                {
                    SendSyncEndBroadcast(false, AndroidReturnCode.UnknownError, exception.ToString());
                }
            }

            finally
            {
                // Runs on every path, including the early failures, so the running flag never
                // stays set after the method returns.
                SetIsSyncRunning(false);
            }
        }

        /// <summary>
        /// Applies a pending download package and restarts blob downloads for it. A
        /// processDownloadPackageEnd broadcast reports the result. The
        /// allowMobileConnectionForBlobs extra is required, and the StartAction/EndAction pair
        /// keeps the service alive while the work is in flight.
        /// </summary>
        public async void ProcessDownloadPackage(Intent intent)
        {
            try
            {
                ClientSyncService.Logger.LogNotice("ProcessDownloadPackage started");
                SetIsSyncRunning(true);
                // Counts this action and, on the first action ever, acquires the shared wake and
                // wifi locks. The finally block balances it with EndAction.
                StartAction();

                if (intent.HasExtra("allowMobileConnectionForBlobs"))
                {
                    var packageFolder = _context.GetExternalFilesDir(null).AbsolutePath;
                    var folder = Path.Combine(packageFolder, "Synchronization");
                    CreateFolder(folder);
                    var tempFolder = Path.Combine(folder, "Temp");
                    CreateFolder(tempFolder);

                    InitSynchronization(tempFolder, packageFolder);

                    // Stored so that later ProcessUploadPackages and blob background work use the
                    // same rule about mobile data.
                    var allowMobileConnectionForBlobs = intent.GetBooleanExtra("allowMobileConnectionForBlobs", false);
                    SaveAllowMobileConnectionForBlobs(allowMobileConnectionForBlobs);

                    // Also saves the parsed value to preferences, where the intent-less
                    // GetDebugMode overload reads it later.
                    bool debugMode = GetDebugMode(intent);

                    bool executeUpgrade = intent.GetBooleanExtra("executeUpgrade", false);

                    ISyncInfoCreator syncInfoCreator = new SyncInfoCreator(_context, true, true);

                    await Task.Run(() =>
                    {
                        AndroidSyncInfo syncInfo = syncInfoCreator.Create(intent);
                        // Passes false for the processed broadcast because the next line reports
                        // Success unconditionally, whether or not a download package was pending.
                        ProccessNotProcessedDownloadPackageAsync(syncInfo, allowMobileConnectionForBlobs, debugMode, false, executeUpgrade);
                        SendProcessDownloadPackageEndBroadcast(CoreReturnCode.Success, null);
                        ClientSyncService.Logger.LogNotice("ProcessDownloadPackage finished");
                    });
                }
                else
                {
                    ClientSyncService.Logger.LogNotice("SynchronizeBackground failed: Missing AllowMobileConnectionForBlobs!");
                    SendProcessDownloadPackageEndBroadcast(AndroidReturnCode.MandatoryParametersMissing, "Missing AllowMobileConnectionForBlobs!");
                }
            }
            catch (SyncInfoCreatingException exception)
            {
                ClientSyncService.Logger.LogNotice("ProcessDownloadPackage failed Missing mandatory parameter {0}", exception.ReturnDetails);
                SendProcessDownloadPackageEndBroadcast(exception.ReturnCode, exception.ReturnDetails);
            }
            catch (Exception exception)
            {
                ClientSyncService.Logger.LogNotice("ProcessDownloadPackage failed: {0}", exception.ToString());
                SendProcessDownloadPackageEndBroadcast(AndroidReturnCode.UnknownError, exception.ToString());
            }
            finally
            {
                EndAction();
                SetIsSyncRunning(false);
            }
        }

        /// <summary>
        /// Background synchronization. It stops the current background sync, saves sync info and
        /// connection flags for later ProcessUploadPackages runs, applies any pending download
        /// package and creates an upload package. It then uploads blobs and starts a background
        /// data sync right away, or enqueues a WorkManager worker when the allowed network is
        /// missing. Both mobile-connection extras are required. A missing extra sends
        /// backgroundSyncFailed with MandatoryParametersMissing.
        /// </summary>
        public async void SynchronizeBackground(Intent intent)
        {
            AndroidSyncInfo androidSyncInfo;
            ISyncInfoCreator syncInfoCreator;
            bool allowMobileConnectionForBlobs;
            bool debugMode;
            bool executeUpgrade;

            try
            {
                ClientSyncService.Logger.LogNotice("SynchronizeBackground started");
                StartAction();

                if (intent.HasExtra("allowMobileConnectionForBlobs"))
                {
                    if (intent.HasExtra("allowMobileConnectionForData"))
                    {
                        // Sets _isStopped at once and cancels the current Synchronization on a
                        // pool thread without waiting. ContinueBackground clears _isStopped again
                        // after the upload package is created.
                        StopBackground();

                        var packageFolder = _context.GetExternalFilesDir(null).AbsolutePath;
                        var folder = Path.Combine(packageFolder, "Synchronization");
                        CreateFolder(folder);
                        var tempFolder = Path.Combine(folder, "Temp");
                        CreateFolder(tempFolder);

                        InitSynchronization(tempFolder, packageFolder);

                        syncInfoCreator = new SyncInfoCreator(_context, false, true);

                        // Clears the old stored values, including both mobile flags, before the
                        // new flags and sync info are saved below.
                        await RemoveSharedPreferencesAsync();

                        allowMobileConnectionForBlobs = intent.GetBooleanExtra("allowMobileConnectionForBlobs", false);
                        var allowMobileConnectionForData = intent.GetBooleanExtra("allowMobileConnectionForData", false);
                        executeUpgrade = intent.GetBooleanExtra("executeUpgrade", false);

                        SaveAllowMobileConnectionForBlobs(allowMobileConnectionForBlobs);
                        SaveAllowMobileConnectionForData(allowMobileConnectionForData);
                        SaveAllowExecuteUpgrade(executeUpgrade);

                        androidSyncInfo = null;
                         debugMode = GetDebugMode(intent);

                        await Task.Run( () =>
                        {
                            ClientSyncService.Logger.LogNotice("SynchronizeBackground create AndroidSyncInfo");
                            androidSyncInfo =  syncInfoCreator.Create(intent);

                            // The sync info saved here is what ProcessUploadPackages later
                            // rebuilds through SyncInfoCreator.CreateAsync without an intent.
                            using(var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
                            {
                                androidSyncInfo.SaveAsync(prefs, _securityKeysHandler).Wait();
                            }

                            try
                            {
                                SetIsSyncRunning(true);
                                // true makes the helper send processDownloadPackageEnd itself, and
                                // only when a download package was actually pending and applied.
                                ProccessNotProcessedDownloadPackageAsync(androidSyncInfo, allowMobileConnectionForBlobs, debugMode, true, executeUpgrade);
                                // The upload package is created through the startup dispatcher
                                // using the sync mode from the intent. Wait rethrows a failure
                                // wrapped in AggregateException, which the generic catch reports
                                // as UnknownError.
                                RemuiStartupDispatcher.Instance.ExecuteAsync(async cancellationToken => _synchronization.CreateUploadPackage(androidSyncInfo.ConnectionString, androidSyncInfo.Key, androidSyncInfo.SyncMode, executeUpgrade)).Wait();
                            }
                            finally
                            {
                                SetIsSyncRunning(false);
                            }
                        });

                        // Clears _isStopped and resumes blob uploads and downloads, so the network
                        // checks below pass unless a stop arrives in the meantime.
                        ContinueBackground();
                        ClientSyncService.Logger.LogNotice("SynchronizeBackground BackgroundSyncUploadPackageCreated");
                        SendBroadcastWithAction("ixritec.sync.client.backgroundSyncUploadPackageCreated");

                        // The data check comes first. For example, with
                        // allowMobileConnectionForData false on a mobile-data connection, the
                        // check fails, no blobs are uploaded now and a worker needing an unmetered
                        // network is enqueued instead.
                        if (IsNetworkAvailableForData(allowMobileConnectionForData) && !_isStopped)
                        {
                            if (IsNetworkAvailableForBlobs(allowMobileConnectionForBlobs) && !_isStopped)
                            {
                                ClientSyncService.Logger.LogNotice("SynchronizeBackground run upload blobs");
                                NetworkCommunicationParams networkParams = CreateFilesSynchronizationNetworkParams(androidSyncInfo);
                                // The session id is parsed from the sync info parameters. A
                                // missing or malformed UserSessionId throws here and is reported
                                // as UnknownError.
                                _blobBackgroundSynchronization.UploadBlobs(Guid.Parse(androidSyncInfo.Parameters["UserSessionId"]), androidSyncInfo.BaseUri, networkParams, allowMobileConnectionForBlobs);
                            }
                            else
                            {
                                // Only the blob upload is deferred to a worker. The background
                                // data sync below still starts.
                                CreateWorker(allowMobileConnectionForBlobs);
                            }

                            // The null check under the lock keeps a second background sync from
                            // starting when ProcessUploadPackages or an earlier call already has
                            // one running.
                            lock (_syncLock)
                            {
                                if (_backgroundSyncTask == null)
                                {
                                    ClientSyncService.Logger.LogNotice("SynchronizeBackground run background synchronization");
                                    // ExecuteSynchronization runs on the thread pool.
                                    // RunBackgroundSyncTask observes its exceptions and clears
                                    // _backgroundSyncTask when it ends.
                                    _backgroundSyncTask = Task.Run(() => ExecuteSynchronization(androidSyncInfo, executeUpgrade));
                                    RunBackgroundSyncTask( _backgroundSyncTask);
                                }
                            }
                        }
                        else
                        {
                            CreateWorker(allowMobileConnectionForData);
                        }

                    }
                    else
                    {
                        ClientSyncService.Logger.LogNotice("SynchronizeBackground failed: Missing AllowMobileConnectionForData!");
                        SendBackgroundSyncFailedBroadcast(AndroidReturnCode.MandatoryParametersMissing, "Missing AllowMobileConnectionForData!");
                        // The return still passes through the finally block, so EndAction balances
                        // the StartAction above.
                        return;
                    }
                }
                else
                {
                    ClientSyncService.Logger.LogNotice("SynchronizeBackground failed: Missing AllowMobileConnectionForBlobs!");
                    SendBackgroundSyncFailedBroadcast(AndroidReturnCode.MandatoryParametersMissing, "Missing AllowMobileConnectionForBlobs!");
                    return;
                }
            }
            catch (SyncInfoCreatingException exception)
            {
                ClientSyncService.Logger.LogNotice("SynchronizeBackground failed: {0}", exception.ToString());
                SendBackgroundSyncFailedBroadcast(exception.ReturnCode, exception.ReturnDetails);
            }
            catch (Exception exception)
            {
                ClientSyncService.Logger.LogNotice("SynchronizeBackground failed: {0}", exception.ToString());
                SendBackgroundSyncFailedBroadcast(AndroidReturnCode.UnknownError, exception.ToString());
            }
            finally
            {
                ClientSyncService.Logger.LogNotice("SynchronizeBackground finished");

                EndAction();
            }
        }
        
        /// <summary>
        /// Sends pending upload packages and runs blob transfers using only the values stored in
        /// preferences, with no intent. Calls are serialized by _semaphoreSlim, and the whole body
        /// is skipped while a background sync task is already recorded. The data branch runs only
        /// when the data flag is stored and the blob branch only when the blob flag is stored, each
        /// subject to its own network check and _isStopped.
        /// </summary>
        public async void ProcessUploadPackages()
        {
            await _semaphoreSlim.WaitAsync();
            // Tracks whether this call did its own StartAction, so that the finally block ends
            // only an action it began.
            var isActionStarted = false;

            try
            {
                var allreadyStarted = false;
                // Read under the lock and then released. The start further down checks again under
                // the lock, in case another path started a task in between.
                lock (_syncLock)
                {
                    allreadyStarted = _backgroundSyncTask != null;
                }

                if (!allreadyStarted)
                {
                    ClientSyncService.Logger.LogNotice("ProcessUploadPackages started");
                    StartAction();
                    isActionStarted = true;

                    bool executeUpgrade;
                    bool existsNotProcessedAutomaticUploadPackage;
                    bool existDownloadPackages;
                    //Upload data

                    bool? allowMobileConnectionForData = GetAllowMobileConnectionForData();
                    // A missing key reads as false, so no upgrade is allowed unless one was saved.
                    executeUpgrade = GetAllowExecuteUpgrade();

                    // No value means Synchronize cleared the flags or no background call has saved
                    // them yet, and then no data is sent.
                    if (allowMobileConnectionForData.HasValue)
                    {
                        ClientSyncService.Logger.LogNotice($"ProcessUploadPackages process data. IsNetworkAvailableForData: {IsNetworkAvailableForData(allowMobileConnectionForData.Value)} _isStopped: {_isStopped}");

                        if (IsNetworkAvailableForData(allowMobileConnectionForData.Value) && !_isStopped)
                        {
                            ClientSyncService.Logger.LogNotice("ProcessUploadPackages process data started");

                            var packageFolder = _context.GetExternalFilesDir(null).AbsolutePath;
                            var folder = Path.Combine(packageFolder, "Synchronization");
                            CreateFolder(folder);
                            var tempFolder = Path.Combine(folder, "Temp");
                            CreateFolder(tempFolder);

                            InitSynchronization(tempFolder, packageFolder);

                            existsNotProcessedAutomaticUploadPackage = false;
                            // The lambda writes the captured local on a pool thread. The await
                            // makes the value visible before the check below.
                            await Task.Run(() => existsNotProcessedAutomaticUploadPackage = _synchronization.ExistsNotProcessedAutomaticUploadPackage());

                            if (existsNotProcessedAutomaticUploadPackage)
                            {
                                ExistUploadPackages existUploadPackages = ExistUploadPackages.No;
                                await Task.Run(()=> existUploadPackages =  _synchronization.ExistsNotProcessedUploadPackage());

                                if (existUploadPackages != ExistUploadPackages.No)
                                {
                                    existDownloadPackages = false;
                                    await Task.Run(()=> existDownloadPackages =  _synchronization.ExistsNotProcessedDownloadPackage());

                                    // For example, AllUploadOnly gives AutomaticIncremental. Any
                                    // other non-No value gives AutomaticIncremental when a
                                    // download package is pending and Full otherwise.
                                    var syncMode = existUploadPackages == ExistUploadPackages.AllUploadOnly || existDownloadPackages ?
                                         SyncMode.AutomaticIncremental : SyncMode.Full;

                                    ISyncInfoCreator syncInfoCreator = new SyncInfoCreator(_context, false, true);

                                    ClientSyncService.Logger.LogNotice("ProcessUploadPackages create AndroidSyncInfo");

                                    using(var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
                                    {
                                        // Rebuilt from the values saved by SynchronizeBackground
                                        // or BackgroundUploadBlob, combined with the sync mode
                                        // chosen above.
                                        AndroidSyncInfo  syncInfo = await syncInfoCreator.CreateAsync(prefs, _securityKeysHandler, syncMode);

                                        // Checked again under the lock, because another caller may
                                        // have started a background task since the first check.
                                        lock (_syncLock)
                                        {
                                            if (_backgroundSyncTask == null)
                                            {
                                                ClientSyncService.Logger.LogNotice("ProcessUploadPackages run background synchronization");
                                                _backgroundSyncTask = Task.Run(() => ExecuteSynchronization(syncInfo, executeUpgrade));
                                                RunBackgroundSyncTask(_backgroundSyncTask);
                                            }
                                        }
                                    }
                                }
                            }

                            ClientSyncService.Logger.LogNotice("ProcessUploadPackages process data finished");

                        }
                        else
                        {
                            // The data network is unavailable under the stored rule, so a worker
                            // is enqueued to retry later. The blob branch below is still
                            // evaluated.
                            CreateWorker(allowMobileConnectionForData.Value);
                        }
                    }


                    //Upload blobs
                    bool? allowMobileConnectionForBlobs = GetAllowMobileConnectionForBlobs();
                    // Independent of the data branch: blobs are handled even when no data was sent
                    // or a worker was enqueued for data.
                    if (allowMobileConnectionForBlobs.HasValue)
                    {
                        ClientSyncService.Logger.LogNotice($"ProcessUploadPackages process blobs. IsNetworkAvailableForBlobs: {IsNetworkAvailableForBlobs( allowMobileConnectionForBlobs.Value)} _isStopped: {_isStopped}");

                        if (IsNetworkAvailableForBlobs(allowMobileConnectionForBlobs.Value) && !_isStopped)
                        {
                            ClientSyncService.Logger.LogNotice("ProcessUploadPackages process blobs started");
                            var syncInfoCreator = new SyncInfoCreator(_context, true, true);
                            AndroidSyncInfo syncInfo;

                            using(var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
                            {
                                // Blob work uses sync info built with SyncMode.Automatic from the
                                // stored values.
                                syncInfo = await syncInfoCreator.CreateAsync(prefs, _securityKeysHandler, SyncMode.Automatic);
                            }

                            NetworkCommunicationParams networkParams = CreateFilesSynchronizationNetworkParams(syncInfo);
                            IFolder folderWithBlobs = new AndroidFolder(syncInfo.BlobsFolderPath);

                            // Reads the value last saved by GetDebugMode(intent). It is false when
                            // none was ever saved.
                            var debugMode = GetDebugMode();
                            // Both transfers are started on the background synchronizer, downloads
                            // first and then uploads. Their results arrive through the event
                            // handlers wired in Init.
                            _blobBackgroundSynchronization.DownloadBlobs(folderWithBlobs, Guid.Parse(syncInfo.Parameters["UserSessionId"]), syncInfo.BaseUri, networkParams, allowMobileConnectionForBlobs.Value, debugMode);
                            _blobBackgroundSynchronization.UploadBlobs(Guid.Parse(syncInfo.Parameters["UserSessionId"]), syncInfo.BaseUri, networkParams, allowMobileConnectionForBlobs.Value);

                            ClientSyncService.Logger.LogNotice("ProcessUploadPackages process blobs finished");
                        }
                    }

                }
            }
            catch (System.Exception exception)
            {
                ClientSyncService.Logger.LogNotice("ProcessUploadPackages failed: {0}", exception.ToString());
                SendBackgroundSyncFailedBroadcast(AndroidReturnCode.UnknownError, exception.ToString());
            }
            finally
            {
                // Released before EndAction so a waiting caller can proceed even if stopping the
                // service follows.
                _semaphoreSlim.Release();
                ClientSyncService.Logger.LogNotice("ProcessUploadPackages finished");
                if (isActionStarted)
                {
                    EndAction();
                }
            }

        }

        /// <summary>
        /// Uploads one file given by blobFilePath as a single blob. It first refreshes the stored
        /// sync info from the intent, keeping the stored mobile flags. Both
        /// allowMobileConnectionForBlobs and blobFilePath are required. A missing extra, a
        /// sync-info error or any other failure sends backgroundUploadBlobFailed.
        /// </summary>
        public async void BackgroundUploadBlob(Intent intent)
        {
            AndroidSyncInfo androidSyncInfo;
            ISyncInfoCreator syncInfoCreator;
            try
            {
                ClientSyncService.Logger.LogNotice("BackgroundUploadBlob started.");
                StartAction();

                if (intent.HasExtra("allowMobileConnectionForBlobs"))
                {
                    if (intent.HasExtra("blobFilePath"))
                    {
                        var blobFilePath = intent.GetStringExtra("blobFilePath");
                        var fileName = Path.GetFileName(blobFilePath);
                        // The whole file is read into memory before any stored values change, so
                        // an unreadable path fails with UnknownError and leaves preferences
                        // untouched.
                        byte[] blobData = FileToByteArray(blobFilePath);
                        syncInfoCreator = new SyncInfoCreator(_context, true, true);
                        
                        // false keeps both mobile-connection flags and removes only the connection
                        // and credential values.
                        await RemoveSharedPreferencesAsync(false);

                        androidSyncInfo = null;
                        try
                        {
                            // The semaphore is taken only after RemoveSharedPreferencesAsync has
                            // released it, and it is held across creation and save so a concurrent
                            // clear cannot land between them.
                            await _sharedPreferencesSemaphore.WaitAsync();
                            await Task.Run(() =>
                            {
                                androidSyncInfo = syncInfoCreator.Create(intent);
                            });

                            using(var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
                            {
                                await androidSyncInfo.SaveAsync(prefs, _securityKeysHandler);
                            }
                        }
                        finally
                        {
                            _sharedPreferencesSemaphore.Release();
                        }

                        var allowMobileConnectionForBlobs = intent.GetBooleanExtra("allowMobileConnectionForBlobs", false);
                        SaveAllowMobileConnectionForBlobs(allowMobileConnectionForBlobs);

                        NetworkCommunicationParams networkParams = CreateFilesSynchronizationNetworkParams(androidSyncInfo);

                        // Awaited, so an upload failure reaches the catches below instead of being
                        // lost.
                        await _blobBackgroundSynchronization.UploadBlobAsync(blobData, fileName, Guid.Parse(androidSyncInfo.Parameters["UserSessionId"]), androidSyncInfo.BaseUri, networkParams, allowMobileConnectionForBlobs);
                    }
                    else
                    {
                        ClientSyncService.Logger.LogNotice("BackgroundUploadBlob failed: Missing BlobFilePath!");
                        SendBackgroundUploadBlobFailedBroadcast(AndroidReturnCode.MandatoryParametersMissing, "Missing BlobFilePath!");
                        return;
                    }
                }
                else
                {
                    ClientSyncService.Logger.LogNotice("BackgroundUploadBlob failed: Missing AllowMobileConnectionForBlobs!");
                    SendBackgroundUploadBlobFailedBroadcast(AndroidReturnCode.MandatoryParametersMissing, "Missing AllowMobileConnectionForBlobs!");
                    return;
                }
            }
            catch (SyncInfoCreatingException exception)
            {
                ClientSyncService.Logger.LogNotice("BackgroundUploadBlob failed: {0}", exception.ToString());
                SendBackgroundUploadBlobFailedBroadcast(exception.ReturnCode, exception.ReturnDetails);
            }
            catch (Exception exception)
            {
                ClientSyncService.Logger.LogNotice("BackgroundUploadBlob failed: {0}", exception.ToString());
                SendBackgroundUploadBlobFailedBroadcast(AndroidReturnCode.UnknownError, exception.ToString());
            }
            finally
            {
                ClientSyncService.Logger.LogNotice("BackgroundUploadBlob finished.");
                EndAction();
            }
        }
        
        /// <summary>
        /// Cancels the current Synchronization on a pool thread, then marks the run canceled and
        /// cancels blob transfers. With shouldSendBroadcastIfNotRunning set and no Synchronization
        /// yet, it reports an UnknownError end instead.
        /// </summary>
        public async void CancelSynchronization(Intent intent, bool shouldSendBroadcastIfNotRunning)
        {
            ClientSyncService.Logger.LogNotice("CancelSynchronization started");
            // Local copy, so the null check and the Cancel call act on the same object even if
            // InitSynchronization replaces the field meanwhile.
            Synchronization sync = _synchronization;
            if (sync != null)
            {
                await Task.Run(() => sync.Cancel());
                ClientSyncService.Logger.LogNotice("Synchronization canceled");
            }
            else if (shouldSendBroadcastIfNotRunning)
            {
                SendSyncEndBroadcast(false, AndroidReturnCode.UnknownError, "Not running synchronization canceled.");
            }

            // Set after the cancel finishes. StartSynchronization, UploadBlobs and DownloadBlobs
            // read it between steps to skip the remaining work.
            _isCancelled = true;
            CancelDownloadBlobs(shouldSendBroadcastIfNotRunning);
            ClientSyncService.Logger.LogNotice("CancelSynchronization finished");
        }

        /// <summary>
        /// Cancels the token source from the last foreground run. Only before the first
        /// StartSynchronization, while no source exists, can the request be answered with a
        /// canceled broadcast instead.
        /// </summary>
        public void CancelDownloadBlobs(bool shouldSendBroadcastIfNotRunning)
        {
            var cancellationTokenSource = _downloadUploadBlobsCancellationToken;

            if(cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                ClientSyncService.Logger.LogNotice("CancelDownloadBlobs: token canceled.");
            }
            else if(shouldSendBroadcastIfNotRunning)
            {
                ClientSyncService.Logger.LogNotice("CancelDownloadBlobs: canceled without token");
                SendSyncDownloadBlobsCanceledBroadcast();
            }
        }

        public void SendIsSynchronizationRunningBroadcast()
        {
            // Plain snapshot of the flag. Writes happen under _syncRunningSyncLock, but this read
            // takes no lock.
            var isSynchronizationRunning = _isSyncRunning;
            var intent = new Intent("ixritec.sync.client.SynchronizationRunning");
            intent.PutExtra("isSynchronizationRunning", isSynchronizationRunning);
            _explicitBroadcastSender.Send(intent);
        }
        
        /// <summary>
        /// Creates a Synchronization first if none exists yet. It then reports true when the
        /// pending upload-package check returns anything other than ExistUploadPackages.No.
        /// </summary>
        public async void SendExistsSynchronizationUploadPackageBroadcast()
        {
            if (_synchronization == null)
            {
                var packageFolder = _context.GetExternalFilesDir(null).AbsolutePath;
                var folder = Path.Combine(packageFolder, "Synchronization");
                CreateFolder(folder);
                var tempFolder = Path.Combine(folder, "Temp");
                CreateFolder(tempFolder);

                InitSynchronization(tempFolder, packageFolder);
            }
            
            ExistUploadPackages existUploadPackages = ExistUploadPackages.No;
            await Task.Run(() => existUploadPackages =  _synchronization.ExistsNotProcessedUploadPackage());

            var exits = existUploadPackages != ExistUploadPackages.No;

            var intent = new Intent("ixritec.sync.client.existsSynchronizationUploadPackage");
            intent.PutExtra("existsSynchronizationUploadPackage", exits);
            _explicitBroadcastSender.Send(intent);
        }

        public void SendIsBackgroundSynchronizationUploadRunningBroadcast()
        {
            var isBackgroundSynchronizationUploadRunning = _isBackgroundSynchronizationUploadRunning;
            var intent = new Intent("ixritec.sync.client.backgroundSynchronizationUploadRunning");
            intent.PutExtra("isBackgroundSynchronizationUploadRunning", isBackgroundSynchronizationUploadRunning);
            _explicitBroadcastSender.Send(intent);
        }


        /// <summary>
        /// Maps an exception that escaped an entry point to the failure broadcast matching the
        /// intent's action. Only the DownloadBlobs action uses the endDownloadingBlobs variant.
        /// Cancel and status-query actions are only logged, and an unlisted action produces
        /// nothing.
        /// </summary>
        public void SendUnknownErrorBroadcast(Intent intent, Exception exception)
        {
            if (intent.Action == "ixritec.sync.client.DownloadBlobs")
            {
                ClientSyncService.Logger.LogNotice("Synchronize failed: {0}", exception.ToString());
                SendSyncEndBroadcast(true, AndroidReturnCode.UnknownError, exception.ToString());
            }
            else if (intent.Action == "ixritec.sync.client.Synchronize")
            {
                ClientSyncService.Logger.LogNotice("Synchronize failed: {0}", exception.ToString());
                SendSyncEndBroadcast(false, AndroidReturnCode.UnknownError, exception.ToString());
            }
            else if (intent.Action == "ixritec.sync.client.cancelSynchronization")
            {
                ClientSyncService.Logger.LogNotice("CancelSynchronization failed: {0}", exception.ToString());
            }
            else if (intent.Action == "ixritec.sync.client.ProcessDownloadPackage")
            {
                ClientSyncService.Logger.LogNotice("ProcessDownloadPackage failed: {0}", exception.ToString());
                SendProcessDownloadPackageEndBroadcast(AndroidReturnCode.UnknownError, exception.ToString());
            }
            else if (intent.Action == "ixritec.sync.client.SynchronizeBackground")
            {
                ClientSyncService.Logger.LogNotice("SynchronizeBackground failed: {0}", exception.ToString());
                SendBackgroundSyncFailedBroadcast(AndroidReturnCode.UnknownError, exception.ToString());
            }
            else if (intent.Action == "ixritec.sync.client.ProcessUploadPackages")
            {
                ClientSyncService.Logger.LogNotice("ProcessUploadPackages failed: {0}", exception.ToString());
                SendBackgroundSyncFailedBroadcast(AndroidReturnCode.UnknownError, exception.ToString());
            }
            else if (intent.Action == "ixritec.sync.client.BackgroundUploadBlob")
            {
                ClientSyncService.Logger.LogNotice("BackgroundUploadBlob failed: {0}", exception.ToString());
                SendBackgroundUploadBlobFailedBroadcast(AndroidReturnCode.UnknownError, exception.ToString());
            }
            else if (intent.Action == "ixritec.sync.client.SynchronizationRunning")
            {
                ClientSyncService.Logger.LogNotice("SynchronizationRunning failed: {0}", exception.ToString());
            }
            else if (intent.Action == "ixritec.sync.client.BackgroundSynchronizationUploadRunning")
            {
                ClientSyncService.Logger.LogNotice("BackgroundSynchronizationUploadRunning failed: {0}", exception.ToString());
            }
            else if (intent.Action == "ixritec.sync.client.SynchronizationExistsUploadPackage")
            {
                ClientSyncService.Logger.LogNotice("SynchronizationExistsUploadPackage failed: {0}", exception.ToString());
            }
        }

        //Private methods

        private void InitSynchronization(string tempFolder, string packageFolder)
        {
            // A new instance on every call replaces the previous one. Handlers attached to the old
            // instance stay with it, so callers re-subscribe on _synchronization after this point.
            _synchronization = new Synchronization(
                new AndroidBufferedStreamFactory(),
                new SqliteMonoConnectionFactory(tempFolder),
                new AndroidHttpCommunication(),
                new NetAndMonoAndroidCompressionStream(),
                new AndroidFolder(packageFolder),
                LogLevel.Detailed);

            ClientSyncService.Logger.LogNotice("Synchronization is initialized;");
        }

        /// <summary>
        /// Enqueues a one-time WorkManager request for SyncNetworkWorker with empty input data. Any
        /// connected network satisfies it when mobile data is allowed, and only an unmetered
        /// network otherwise.
        /// </summary>
        private void CreateWorker(bool allowMobileConnection)
        {
            ClientSyncService.Logger.LogInfo("Started create Sync Worker");

            Constraints constraints = new Constraints.Builder()
                .SetRequiredNetworkType(NetworkType.Connected)
                .Build();

            // For example, allowMobileConnection false replaces the Connected constraint with
            // Unmetered, so the worker waits for a non-metered network such as typical Wi-Fi.
            if (!allowMobileConnection)
            {
                constraints = new Constraints.Builder()
                    .SetRequiredNetworkType(NetworkType.Unmetered)
                    .Build();
            }

            var syncWorkRequest = OneTimeWorkRequest.Builder.From<SyncNetworkWorker>();
            syncWorkRequest.SetConstraints(constraints);

            var  syncWorkerData = new AndroidX.Work.Data.Builder()
                .Build();

            syncWorkRequest.SetInputData(syncWorkerData);

            // Enqueue adds a new request on each call. Repeated failures can therefore queue
            // several workers.
            WorkManager.Instance.Enqueue(syncWorkRequest.Build());

            ClientSyncService.Logger.LogInfo("Ended create Sync Worker");
        }

        /// <summary>
        /// Returns the extra or throws ArgumentException whose message is the extra's name. Both a
        /// missing extra and an empty string count as absent.
        /// </summary>
        private static string TryGetStringExtra(Intent intent, string extraDataName)
        {
            string extra = intent.GetStringExtra(extraDataName);
            if (String.IsNullOrEmpty(extra))
                throw new ArgumentException(extraDataName);
            return extra;
        }

        /// <summary>
        /// Posts the sync notification and promotes the service to the foreground. It does nothing
        /// when Init was never given a service.
        /// </summary>
        private void StartForegroundService(string notificationDescription)
        {
            if (_service is not null)
            {
                ClientSyncService.Logger.LogNotice("StartForegroundService started : " + notificationDescription);

                var notificationManager = (NotificationManager) _context.GetSystemService(Context.NotificationService);
                var notification = AndroidServicesNotificationsManager.Instance.GetUpdatedNotification(_context, notificationManager,
                    AndroidServiceType.Sync, true, notificationDescription, ClientSyncService.Logger);

                // Above API level 33 the overload with the data-sync foreground service type is
                // used, as newer Android versions require a declared type for foreground services.
                if ((int)Build.VERSION.SdkInt > 33)
                {
                    _service.StartForeground(AndroidServicesNotificationsManager.Instance.NotificationId, notification, ForegroundService.TypeDataSync);
                }
                else
                {
                    _service.StartForeground(AndroidServicesNotificationsManager.Instance.NotificationId, notification);
                }

                _isForegroundServiceStarted = true;
            }
        }

        /// <summary>
        /// Leaves the foreground state after a sync. If the notifications manager says the
        /// notification must stay visible, it is re-posted in the foreground with the non-running
        /// state instead of being removed. The started flag is cleared in both cases.
        /// </summary>
        private void StopForegroundService()
        {
            if (_isForegroundServiceStarted && _service is not null)
            {
                var notificationManager = (NotificationManager) _context.GetSystemService(Context.NotificationService);
                var  notification = AndroidServicesNotificationsManager.Instance.GetUpdatedNotification(_context, notificationManager,
                    AndroidServiceType.Sync, false, null, ClientSyncService.Logger);

                if (AndroidServicesNotificationsManager.Instance.MustNotificationRemainVisible())
                {
                    if ((int)Build.VERSION.SdkInt > 33)
                    {
                        _service.StartForeground(AndroidServicesNotificationsManager.Instance.NotificationId, notification, ForegroundService.TypeDataSync);
                    }
                    else
                    {
                        _service.StartForeground(AndroidServicesNotificationsManager.Instance.NotificationId, notification);
                    }
                }
                else
                {
                    // true also removes the notification.
                    _service.StopForeground(true);
                }

                _isForegroundServiceStarted = false;
            }
        }

        /// <summary>
        /// Sends download progress as a JSON extra with downloadedBlobsCount and totalBlobsCount,
        /// for example 3 and 10 after three of ten blobs.
        /// </summary>
        private void SendSyncBlobsProgressBroadcast(int downloadedBlobsCount, int totalBlobsCount)
        {
            var intent = new Intent("ixritec.sync.client.downloadingBlobsProgress");
            var returnData = new JObject(new JProperty("downloadedBlobsCount", downloadedBlobsCount),
                new JProperty("totalBlobsCount", totalBlobsCount));

            if (!string.IsNullOrEmpty(returnData.ToString()))
            {
                intent.PutExtra("returnJsonData",  returnData.ToString());
            }

            _explicitBroadcastSender.Send(intent);
        }

        /// <summary>
        /// Reports a successful data phase before blob download begins. Unlike
        /// SendSyncEndBroadcast, it sends no generic end intent, does not set _isEndBroadcastSent
        /// and does not stop the service.
        /// </summary>
        private void SendSyncDataSuccessEndBroadcast(int returnCode, string returnDetails)
        {
            ClientSyncService.Logger.LogNotice("SendSyncDataSuccessEndBroadcast send started: EndData with returnCode: " + returnCode);

            var intent = new Intent("ixritec.sync.client.endData");
            intent.PutExtra("returnCode", returnCode);

            if (AreThereReturnDetails(returnDetails))
            {
                intent.PutExtra("returnDetails", returnDetails);
            }

            _explicitBroadcastSender.Send(intent);
        }

        private void SendSyncEndBroadcast(bool endDownloadingBlobs, int returnCode, string returnDetails)
        {
            SendSyncEndBroadcast(endDownloadingBlobs,returnCode,returnDetails, null);
        }


        /// <summary>
        /// Reports a canceled blob download with DownloadBlobsCanceled on both the
        /// endDownloadingBlobs and the generic end intent. It bypasses _isEndBroadcastSent and does
        /// not stop the foreground service or the service.
        /// </summary>
        private void SendSyncDownloadBlobsCanceledBroadcast()
        {
            var returnCode = AndroidReturnCode.DownloadBlobsCanceled;

            ClientSyncService.Logger.LogNotice("SendSyncDownloadBlobsCanceledBroadcast send started: EndDownloadingBlobs with returnCode: " + returnCode);

            var endDownloadingBlobsIntent = new Intent("ixritec.sync.client.endDownloadingBlobs");
            endDownloadingBlobsIntent.PutExtra("returnCode", returnCode);

            var endIntent = new Intent("ixritec.sync.client.end");
            endIntent.PutExtra("returnCode", returnCode);

            try
            {
                ClientSyncService.Logger.LogNotice("SendSyncDownloadBlobsCanceledBroadcast send finished: EndDownloadingBlobs" );
            }
            finally
            {
                // Sent from finally so a logging failure cannot suppress the cancel broadcasts.
                _explicitBroadcastSender.Send(endDownloadingBlobsIntent);
                _explicitBroadcastSender.Send(endIntent);
            }
        }

        /// <summary>
        /// Sends the end of a foreground run once: the specific endDownloadingBlobs or endData
        /// intent plus the generic end intent, both with the return code. It then stops the
        /// foreground state and the service. For example, if UploadBlobs already reported
        /// UploadingBlobsFailure, the later summary call in StartSynchronization is dropped.
        /// </summary>
        private void SendSyncEndBroadcast(bool endDownloadingBlobs, int returnCode, string returnDetails, string jsonData)
        {
            if (!_isEndBroadcastSent)
            {
                ClientSyncService.Logger.LogNotice("SendSyncEndBroadcast send started: " + (endDownloadingBlobs ? "EndDownloadingBlobs" : "EndData" )+ " with returnCode: " + returnCode);

                var intent = new Intent(endDownloadingBlobs ? "ixritec.sync.client.endDownloadingBlobs" : "ixritec.sync.client.endData");
                intent.PutExtra("returnCode", returnCode);

                var endIntent = new Intent("ixritec.sync.client.end");
                endIntent.PutExtra("returnCode", returnCode);

                try
                {
                    if (AreThereReturnDetails(returnDetails))
                    {
                        intent.PutExtra("returnDetails", returnDetails);
                        endIntent.PutExtra("returnDetails", returnDetails);
                    }

                    // The JSON payload goes only on the specific intent. The generic end intent
                    // carries just the code and details.
                    if (!string.IsNullOrEmpty(jsonData))
                    {
                        intent.PutExtra("returnJsonData",  jsonData);
                    }

                    ClientSyncService.Logger.LogNotice("SendSyncEndBroadcast send finished: " + (endDownloadingBlobs ? "EndDownloadingBlobs" : "EndData" ));
                }
                finally
                {
                    _explicitBroadcastSender.Send(intent);
                    _explicitBroadcastSender.Send(endIntent);
                    StopForegroundService();
                    ServiceStopSelf();
                }

                // Set after the finally block. If a send throws, the flag stays false and a later
                // call may try again.
                _isEndBroadcastSent = true;
            }

        }

        private void ServiceStopSelf()
        {
            if (_service is not null)
            {
                _service.StopSelf();
            }
        }

        private static bool AreThereReturnDetails(string returnDetails)
        {
            return !string.IsNullOrEmpty(returnDetails);
        }

        /// <summary>
        /// Runs one foreground sync on a pool thread while holding its own wake and wifi locks.
        /// Depending on the mode, it applies a pending download package, uploads blobs, creates an
        /// upload package and runs Synchronization.Start. For non-Incremental modes it then
        /// processes the download package and downloads blobs. With onlyDownloadBlobs it only
        /// downloads the blobs the database lists. Every outcome ends in an end broadcast, and
        /// progress handlers are detached in finally.
        /// </summary>
        private void StartSynchronization(AndroidSyncInfo syncInfo, Intent intent, bool onlyDownloadBlobs, bool executeUpgrade)
        {
            ClientSyncService.Logger.LogNotice("StartSynchronization started");

            RememberPrivateKey(syncInfo);

            var powerManager = (PowerManager)_context.GetSystemService(Context.PowerService);
            var wifiManager = (WifiManager)_context.GetSystemService(Context.WifiService);
            // Local locks separate from the ones StartAction keeps. They cover only this run and
            // are released in finally.
            var wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, "Ixritec Synchronization Wake Lock");
            var wifiLock = wifiManager.CreateWifiLock(WifiMode.FullHighPerf, "Ixritec Synchronization Wifi Lock");

            _isEndBroadcastSent = false;
            // A fresh token source per run, so a cancel from an earlier run does not affect this
            // one. CancelDownloadBlobs targets this instance.
            _downloadUploadBlobsCancellationToken = new CancellationTokenSource();
            // Default result used when Start is never reached, for example after a cancel or a
            // failed blob upload. Its SynchronizationBeginningFailure code is what the final
            // report would carry.
            var result = new SyncResult(CoreReturnCode.SynchronizationBeginningFailure, null, null, null);
            var debugMode = GetDebugMode(intent);

            IFolder folderWithBlobs =  new AndroidFolder(syncInfo.BlobsFolderPath);

            try
            {
                wakeLock.Acquire();
                wifiLock.Acquire();

                // For manual (non-Automatic) data runs, a pending download package is applied
                // before anything is uploaded, and its completion is broadcast.
                if(!onlyDownloadBlobs && syncInfo.SyncMode != SyncMode.Automatic)
                    if (_synchronization.ExistsNotProcessedDownloadPackage())
                    {
                        RemuiStartupDispatcher.Instance.ExecuteAsync(async cancellationToken => _synchronization.ProcessDownloadPackage(syncInfo.ConnectionString, syncInfo.Key, executeUpgrade, false)).Wait();
                        SendProcessDownloadPackageEndBroadcast(CoreReturnCode.Success, null);
                    }

                // Automatic mode first uploads blobs changed since the last saved sync date
                // through the background synchronizer. This is skipped when no date has been saved
                // yet.
                if (syncInfo.SyncMode == SyncMode.Automatic && !onlyDownloadBlobs)
                {
                    UploadBlobsForUploadedData(syncInfo.BaseUri, syncInfo);
                }

                // These handlers relay each Synchronization stage as a broadcast. They are removed
                // in finally so that the next run's subscriptions do not double up.
                _synchronization.SynchronizationBeginning += HandleOnSynchronizationBeginning;
                _synchronization.SynchronizationBeginned += HandleOnSynchronizationBeginned;
                _synchronization.Uploading += HandleOnSynchronizationUploading;
                _synchronization.Uploaded += HandleOnSynchronizationUploaded;
                _synchronization.Downloading += HandleOnSynchronizationDownloading;
                _synchronization.Downloaded += HandleOnSynchronizationDownloaded;
                _synchronization.AddedToWaitQueue += HandleOnSynchronizationAddedToWaitQueue;
                _synchronization.UpgradeScriptDownloading += HandleOnSynchronizationUpgradeScriptDownloading;
                _synchronization.UpgradeScriptDownloaded += HandleOnSynchronizationUpgradeScriptDownloaded;
                _synchronization.DatabaseUpgrading += HandleOnSynchronizationDatabaseUpgrading;
                _synchronization.DatabaseUpgraded += HandleOnSynchronizationDatabaseUpgraded;

                // Blob-only mode skips all data work and downloads the blobs the local database
                // reports as missing.
                if (onlyDownloadBlobs)
                {
                    var blobSynchronization = CreateBlobSynchronization();

                    HashSet<string> blobsForDownload = new HashSet<string>();

                    // Wait with the run's token throws OperationCanceledException on cancel.
                    // Nothing here catches it, so it reaches Synchronize's generic catch.
                    RemuiStartupDispatcher.Instance.ExecuteAsync(async cancellationToken =>
                    {
                        blobsForDownload = blobSynchronization.GetBlobsForDownload(syncInfo.ConnectionString, syncInfo.Key);

                    }, _downloadUploadBlobsCancellationToken.Token).Wait(_downloadUploadBlobsCancellationToken.Token);

                    // On false, DownloadBlobs has already sent the failure or cancel broadcast, so
                    // the method just falls through to the finally cleanup.
                    if (DownloadBlobs(blobSynchronization, blobsForDownload, syncInfo.BaseUri, syncInfo, folderWithBlobs, debugMode, _downloadUploadBlobsCancellationToken.Token))
                    {
                        SendSyncEndBroadcast(true, CoreReturnCode.Success, null);
                        ClientSyncService.Logger.LogNotice("StartSynchronization finished successfully (onlyDownloadBlobs = true)");
                        return;
                    }
                }
                else
                {
                    var uploadBlobsFailedOrCanceled = false;

                    //Upload Blobs
                    if (syncInfo.SyncMode != SyncMode.Automatic)
                    {
                        // Manual modes upload local blobs before the data upload package is built.
                        // A failed or canceled upload skips both the package and the data sync.
                        uploadBlobsFailedOrCanceled = !UploadBlobs(syncInfo.BaseUri, syncInfo, folderWithBlobs, _downloadUploadBlobsCancellationToken.Token);

                        if (!uploadBlobsFailedOrCanceled && !_isCancelled)
                        {
                            try
                            {
                                // A failure here sends UploadFailure and rethrows. The
                                // UnknownError that Synchronize then tries to send is dropped
                                // because an end broadcast was already sent.
                                RemuiStartupDispatcher.Instance.ExecuteAsync(async cancellationToken =>  _synchronization.CreateUploadPackage(syncInfo.ConnectionString, syncInfo.Key, syncInfo.SyncMode, executeUpgrade), _downloadUploadBlobsCancellationToken.Token).Wait(_downloadUploadBlobsCancellationToken.Token);
                                SendBroadcastWithAction("ixritec.sync.client.uploadPackageCreated");
                            }
                            catch (Exception exception)
                            {
                                ClientSyncService.Logger.LogNotice("StartSynchronization failed: {0}", exception.ToString());
                                SendSyncEndBroadcast(false, CoreReturnCode.UploadFailure, exception.ToString());
                                throw;
                            }
                        }
                    }

                    //Synchronization
                    if (!uploadBlobsFailedOrCanceled && !_isCancelled)
                    {
                        // Blocks until the data exchange finishes and returns the result the final
                        // report is based on.
                        result = _synchronization.Start(syncInfo, false, executeUpgrade);

                        if (result.ReturnCode == CoreReturnCode.Success)
                        {
                            // The local time of this success is what UploadBlobsForUploadedData
                            // uses as its lower bound in the next Automatic run.
                            LastSyncDate.Save(DateTime.Now);

                            SendSyncStatusChangedBroadcast(SyncStatusAction.Data, SyncStatus.Success);

                            if (syncInfo.SyncMode == SyncMode.Automatic)
                            {
                                SendSyncStatusChangedBroadcast(SyncStatusAction.UploadBlobs, SyncStatus.Success);
                            }
                        }

                        // Incremental runs end after the data exchange. Other modes also apply the
                        // downloaded package and fetch the blobs it references.
                        if(result.ReturnCode == CoreReturnCode.Success && syncInfo.SyncMode != SyncMode.Incremental)
                        {
                            BlobSynchronization blobSynchronization;
                            var blobsForDownload = new HashSet<string>();

                            try
                            {
                                // Full mode passes true as the last argument. The other
                                // non-Incremental modes pass false.
                                RemuiStartupDispatcher.Instance.ExecuteAsync(async cancellationToken =>  _synchronization.ProcessDownloadPackage(syncInfo.ConnectionString, syncInfo.Key, executeUpgrade, syncInfo.SyncMode == SyncMode.Full), _downloadUploadBlobsCancellationToken.Token).Wait(_downloadUploadBlobsCancellationToken.Token);

                                blobSynchronization = CreateBlobSynchronization();

                                RemuiStartupDispatcher.Instance.ExecuteAsync(async cancellationToken =>  blobsForDownload = blobSynchronization.GetBlobsForDownload(syncInfo.ConnectionString, syncInfo.Key), _downloadUploadBlobsCancellationToken.Token).Wait(_downloadUploadBlobsCancellationToken.Token);

                                // The endData success is sent before blob download starts. The
                                // final end broadcast comes later from DownloadBlobs or from the
                                // summary below.
                                SendSyncDataSuccessEndBroadcast(CoreReturnCode.Success, null);
                            }
                            catch (Exception exception)
                            {
                                ClientSyncService.Logger.LogNotice("StartSynchronization failed: {0}", exception.ToString());
                                SendSyncEndBroadcast(false, CoreReturnCode.DownloadFailure, exception.ToString());
                                throw;
                            }

                            //Process Download Blobs
                            uploadBlobsFailedOrCanceled = !DownloadBlobs(blobSynchronization, blobsForDownload , syncInfo.BaseUri, syncInfo, folderWithBlobs, debugMode, _downloadUploadBlobsCancellationToken.Token);
                        }

                    }

                    // Summary report. A network exception with an HTTP status becomes ServerError
                    // with "Synchronization failed due to server error.". One without a status
                    // becomes NoInternetConnection. Otherwise the core return code is forwarded.
                    if (!uploadBlobsFailedOrCanceled)
                    {
                        var  networkErrorDetails = string.Empty;

                        if(result.NetworkCommunicationException != null)
                        {
                            if(result.NetworkCommunicationException.HttpStatusCode != null)
                            {
                                networkErrorDetails = ConvertReturnCodeDetailsToMessage(result);
                                SendSyncEndBroadcast(false, AndroidReturnCode.ServerError, networkErrorDetails);
                            }
                            else
                            {
                                networkErrorDetails = ConvertReturnCodeDetailsToMessage(result);
                                SendSyncEndBroadcast(false, AndroidReturnCode.NoInternetConnection, networkErrorDetails);
                            }
                        }
                        else
                        {
                            // A successful non-Incremental run ends on the endDownloadingBlobs
                            // action, because blobs were downloaded. Incremental success and every
                            // failure end on endData.
                            bool isSuccessEnded = result.ReturnCode == CoreReturnCode.Success && syncInfo.SyncMode != SyncMode.Incremental;
                            SendSyncEndBroadcast(isSuccessEnded, result.ReturnCode, result.ReturnCodeDetails);
                        }
                        
                        ClientSyncService.Logger.LogNotice("StartSynchronization finished ReturnCode: {0} ReturnCodeDetails:{1}", result.ReturnCode, result.ReturnCodeDetails);
                        
                        if (!string.IsNullOrEmpty(networkErrorDetails))
                        {
                            ClientSyncService.Logger.LogNotice("NetworkErrorDetails: {0}", networkErrorDetails);
                        }

                        // Stores or clears the last data-error details for the next sync,
                        // depending on the result.
                        SaveLastSyncResult(result);
                    }
                    
                    // Send attempted after a cancel. It is dropped when an earlier report in this
                    // run already sent the end broadcasts.
                    if (_isCancelled)
                    {
                        SendSyncEndBroadcast(false, CoreReturnCode.Canceled, null);
                    }
                }

            }
            finally
            {
                _synchronization.SynchronizationBeginning -= HandleOnSynchronizationBeginning;
                _synchronization.SynchronizationBeginned -= HandleOnSynchronizationBeginned;
                _synchronization.Uploading -= HandleOnSynchronizationUploading;
                _synchronization.Uploaded -= HandleOnSynchronizationUploaded;
                _synchronization.Downloading -= HandleOnSynchronizationDownloading;
                _synchronization.Downloaded -= HandleOnSynchronizationDownloaded;
                _synchronization.AddedToWaitQueue -= HandleOnSynchronizationAddedToWaitQueue;
                _synchronization.UpgradeScriptDownloading -= HandleOnSynchronizationUpgradeScriptDownloading;
                _synchronization.UpgradeScriptDownloaded -= HandleOnSynchronizationUpgradeScriptDownloaded;
                _synchronization.DatabaseUpgrading -= HandleOnSynchronizationDatabaseUpgrading;
                _synchronization.DatabaseUpgraded -= HandleOnSynchronizationDatabaseUpgraded;

                // Released on every path, including exceptions, so a failed run does not keep the
                // device awake or the radio on high performance.
                wifiLock.Release();
                wakeLock.Release();
                ClientSyncService.Logger.LogNotice("StartSynchronization finished");
            }
        }

        /// <summary>
        /// Keeps a reference to the certificate's private key when both the certificate and its key
        /// are present. Otherwise any earlier key is left as it was.
        /// </summary>
        private void RememberPrivateKey(AndroidSyncInfo syncInfo)
        {
            if (syncInfo.ClientCertificate != null && syncInfo.ClientCertificate.PrivateKey != null)
            {
                privateKey = syncInfo.ClientCertificate.PrivateKey;
                GC.KeepAlive(privateKey);
            }
        }
        
        /// <summary>
        /// Sends an intent that has only an action and no extras, used for the simple stage
        /// notifications.
        /// </summary>
        private void SendBroadcastWithAction(string action)
        {
            var intent = new Intent();
            intent.SetAction(action);
            _explicitBroadcastSender.Send(intent);
        }

        private static void CreateFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>
        /// Downloads the given blobs into folderWithBlobs and returns true only when the download
        /// completed. Cancellation sends the canceled broadcast. Other failures send
        /// DownloadingBlobsFailure with the failed-blob count as JSON. If the run was already
        /// canceled, it sends DownloadBlobsCanceled and downloads nothing.
        /// </summary>
        private bool DownloadBlobs(BlobSynchronization blobSynchronization, HashSet<string> blobsForDownload, string serverUri, AndroidSyncInfo syncInfo, IFolder folderWithBlobs, bool debugMode, CancellationToken cancellationToken)
        {
            bool result = false;

            if (!_isCancelled)
            {
                ClientSyncService.Logger.LogNotice("DownloadBlobs started");

                // Progress handler attached for this download only. Every catch below handles its
                // exception, so the detach further down is always reached.
                blobSynchronization.BlobDownloaded += HandleOnBlobDownloaded;

                try
                {
                    SendBroadcastWithAction("ixritec.sync.client.downloadingBlobs");

                    blobSynchronization.DownloadBlobsAsync(
                        folderWithBlobs,
                        Guid.Parse(syncInfo.Parameters["UserSessionId"]),
                        blobsForDownload,
                        serverUri,
                        CreateFilesSynchronizationNetworkParams(syncInfo),
                        cancellationToken,
                        debugMode).Wait(cancellationToken);

                    SendSyncStatusChangedBroadcast(SyncStatusAction.DownloadBlobs, SyncStatus.Success);
                    SendBroadcastWithAction("ixritec.sync.client.downloadedBlobs");
                    result = true;
                }
                catch (TaskCanceledException exception)
                {
                    result = false;
                    ClientSyncService.Logger.LogNotice("DownloadBlobs failed: {0}", exception.ToString());
                    SendSyncDownloadBlobsCanceledBroadcast();
                }
                catch (OperationCanceledException ex)
                {
                    result = false;
                    ClientSyncService.Logger.LogNotice("DownloadBlobs failed: {0}", ex.ToString());
                    SendSyncDownloadBlobsCanceledBroadcast();
                }
                catch (Exception exception)
                {
                    var failedBlobsCount = 0;
                    // Wait wraps the task's failure in an AggregateException, so the blob
                    // exception sits in InnerException. For example, four failed blobs give
                    // numOfFailedBlobs 4. Any other inner exception gives 0.
                    if ((exception.InnerException is DownloadingBlobException))
                    {
                        failedBlobsCount = ((DownloadingBlobException)exception.InnerException).FailedBlobs.ToList().Count;
                    }

                    result = false;

                    var reutrnDataJson = new JObject(new JProperty("numOfFailedBlobs", failedBlobsCount));
                    ClientSyncService.Logger.LogNotice("DownloadBlobs of {0} blobs failed: {1}", failedBlobsCount, exception.ToString());
                    SendSyncStatusChangedBroadcast(SyncStatusAction.DownloadBlobs, SyncStatus.Failed);
                    SendSyncEndBroadcast(true, AndroidReturnCode.DownloadingBlobsFailure, $"Download images and documents of {failedBlobsCount} blobs failed: {exception}", reutrnDataJson.ToString());
                }

                blobSynchronization.BlobDownloaded -= HandleOnBlobDownloaded;

                ClientSyncService.Logger.LogNotice("DownloadBlobs finished");
            }
            else
            {
                SendSyncEndBroadcast(true, AndroidReturnCode.DownloadBlobsCanceled, null);
            }

            return result;
        }

        /// <summary>
        /// Uploads all pending blobs through the startup dispatcher and returns true only on
        /// completion. Cancellation sends UploadBlobsCanceled and other failures send
        /// UploadingBlobsFailure, both as endData. If the run was already canceled, it sends
        /// UploadBlobsCanceled and uploads nothing.
        /// </summary>
        private bool UploadBlobs(string serverUri, AndroidSyncInfo syncInfo, IFolder folderWithBlobs, CancellationToken cancellationToken)
        {
            bool result = false;

            if (!_isCancelled)
            {
                ClientSyncService.Logger.LogNotice("UploadBlobs started");

                var blobSynchronization = CreateBlobSynchronization();

                try
                {
                    SendBroadcastWithAction("ixritec.sync.client.uploadingBlobs");

                    // The token reaches both the dispatcher and the upload itself, and
                    // Wait(cancellationToken) also stops waiting as soon as the token is canceled.
                    RemuiStartupDispatcher.Instance.ExecuteAsync(async token => await blobSynchronization.UploadBlobsAsync(
                        folderWithBlobs,
                        Guid.Parse(syncInfo.Parameters["UserSessionId"]),
                        syncInfo.ConnectionString,
                        syncInfo.Key,
                        serverUri,
                        CreateFilesSynchronizationNetworkParams(syncInfo),
                        token,
                        true), cancellationToken).Wait(cancellationToken);

                    SendBroadcastWithAction("ixritec.sync.client.uploadedBlobs");
                    result = true;
                    SendSyncStatusChangedBroadcast(SyncStatusAction.UploadBlobs, SyncStatus.Success);
                }
                catch (TaskCanceledException exception)
                {
                    result = false;
                    ClientSyncService.Logger.LogNotice("UploadBlobs failed: {0}", exception.ToString());
                     SendSyncEndBroadcast(false, AndroidReturnCode.UploadBlobsCanceled, null);
                }
                catch (OperationCanceledException exception)
                {
                    result = false;
                    ClientSyncService.Logger.LogNotice("UploadBlobs failed: {0}", exception.ToString());
                    SendSyncEndBroadcast(false, AndroidReturnCode.UploadBlobsCanceled, null);
                }
                catch (Exception exception)
                {
                    SendSyncStatusChangedBroadcast(SyncStatusAction.UploadBlobs, SyncStatus.Failed);
                    result = false;
                    ClientSyncService.Logger.LogNotice("UploadBlobs failed: {0}", exception.ToString());
                     SendSyncEndBroadcast( false, AndroidReturnCode.UploadingBlobsFailure, $"Upload images and documents failed: {exception}");
                }

                ClientSyncService.Logger.LogNotice("UploadBlobs finished");
            }
            else
            {
                SendSyncEndBroadcast(false, AndroidReturnCode.UploadBlobsCanceled, null);
            }

            return result;
        }


        /// <summary>
        /// Builds a one-off BlobSynchronization rooted at the external files directory, with new
        /// connection and network factories each time. The sync info's blob folder is passed
        /// separately to each call.
        /// </summary>
        private BlobSynchronization CreateBlobSynchronization()
        {
            IFolder folderWithBlobs = new AndroidFolder(_context.GetExternalFilesDir(null).AbsolutePath);

            SQLiteConnectionFactory dbConnectionFactory = new SQLiteConnectionFactory();
            AndroidNetworkClientFactory networkClientFactory = new AndroidNetworkClientFactory();

            IBlobStorageUrlProvider blobStorageUrlProvider =
                new BlobStorageUrlProvider(networkClientFactory);

            IBlobStorageService blobStorageService =
                new BlobStorageService(networkClientFactory);

            return new BlobSynchronization(dbConnectionFactory, blobStorageUrlProvider, blobStorageService, folderWithBlobs, _exceptionalBlobListe);
        }

        /// <summary>
        /// Same wiring as CreateBlobSynchronization plus the shared network connectivity object,
        /// which the background synchronizer uses to react to network changes. Called once from
        /// Init.
        /// </summary>
        private BlobBackgroundSynchronization CreateBlobBackgroundSynchronization()
        {
            IFolder folderWithBlobs = new AndroidFolder(_context.GetExternalFilesDir(null).AbsolutePath);

            SQLiteConnectionFactory dbConnectionFactory = new SQLiteConnectionFactory();
            AndroidNetworkClientFactory networkClientFactory = new AndroidNetworkClientFactory();

            IBlobStorageUrlProvider blobStorageUrlProvider =
                new BlobStorageUrlProvider(networkClientFactory);

            IBlobStorageService blobStorageService =
                new BlobStorageService(networkClientFactory);

            return new BlobBackgroundSynchronization(dbConnectionFactory, blobStorageUrlProvider, blobStorageService,
                _androidNetworkConnectivity, folderWithBlobs, _exceptionalBlobListe);
        }


        /// <summary>
        /// Blob transfers authenticate with the same client certificate and server credential as
        /// the data sync. The certificate is cast to the network layer's own type.
        /// </summary>
        private NetworkCommunicationParams CreateFilesSynchronizationNetworkParams(AndroidSyncInfo syncInfo)
        {
            return new NetworkCommunicationParams()
            {
                Certificate = (DalleZo.Core.Interfaces.NetworkCommunication.ClientCertificate)syncInfo.ClientCertificate,
                ServerCredential = syncInfo.ServerCredential
            };
        }

        /// <summary>
        /// Parses the debugMode string extra with bool.TryParse, which accepts "true"/"false" in
        /// any letter case, and persists the result. For example, "TRUE" gives true while "1",
        /// "yes" or a missing extra give false.
        /// </summary>
        private bool GetDebugMode(Intent intent)
        {
            bool resultValue = false;

            var debugModeText = intent.GetStringExtra("debugMode");

            if (!string.IsNullOrEmpty(debugModeText))
            {
                bool debugMode;
                if (bool.TryParse(debugModeText, out debugMode))
                {
                    resultValue = debugMode;
                }
            }

            SaveDebugMode(resultValue);
            return resultValue;
        }

        /// <summary>
        /// Stage handlers from here on each forward one Synchronization event as the broadcast
        /// action of the same stage.
        /// </summary>
        private void HandleOnSynchronizationBeginning(object sender, EventArgs e)
        {
            SendBroadcastWithAction("ixritec.sync.client.beginning");
        }

        private void HandleOnSynchronizationBeginned(object sender, EventArgs e)
        {
            SendBroadcastWithAction("ixritec.sync.client.beginned");
        }

        private void HandleOnSynchronizationUploading(object sender, EventArgs e)
        {
            SendBroadcastWithAction("ixritec.sync.client.uploading");
        }

        private void HandleOnSynchronizationUploaded(object sender, EventArgs e)
        {
            SendBroadcastWithAction("ixritec.sync.client.uploaded");
        }

        private void HandleOnSynchronizationDownloading(object sender, EventArgs e)
        {
            SendBroadcastWithAction("ixritec.sync.client.downloading");
        }

        private void HandleOnSynchronizationDownloaded(object sender, EventArgs e)
        {
            SendBroadcastWithAction("ixritec.sync.client.downloaded");
        }

        private void HandleOnSynchronizationAddedToWaitQueue(object sender, EventArgs e)
        {
            SendBroadcastWithAction("ixritec.sync.client.addedToWaitQueue");
        }

        /// <summary>
        /// Relays each blob-downloaded event as a progress broadcast with the downloaded and total
        /// counts.
        /// </summary>
        private void HandleOnBlobDownloaded(object sender, BlobDownloadedEventHandler e)
        {
            var downloadedBlobsCount = e.DownloadedBlobsCount;
            var totalBlobsCount = e.TotalBlobsCount;

            SendSyncBlobsProgressBroadcast(downloadedBlobsCount, totalBlobsCount);
        }

        /// <summary>
        /// Clears _isStopped and resumes both blob directions on the background synchronizer.
        /// </summary>
        private void ContinueBackground()
        {
            ClientSyncService.Logger.LogNotice("ContinueBackground");
            _isStopped = false;
            _blobBackgroundSynchronization.ContinueUpload();
            _blobBackgroundSynchronization.ContinueDownload();
        }

        /// <summary>
        /// Marks background work stopped at once and cancels the current Synchronization on a pool
        /// thread. Cancel exceptions are swallowed, and callers cannot await completion.
        /// </summary>
        private async void StopBackground()
        {
            ClientSyncService.Logger.LogNotice("StopBackground");
            _isStopped = true;

            await Task.Run(()=>
            {
                try
                {
                    _synchronization.Cancel();
                }
                catch
                {
                }
            });
        }
        
        /// <summary>
        /// Stops blob downloads and uploads and cancels the background sync, then waits for blob
        /// uploads and downloads, clears the download folder and finally awaits any running
        /// background sync task. The waitForBackgroundSync broadcast is sent at most once, the
        /// first time any of these waits needs it.
        /// </summary>
        private async Task StopAndWaitForFinishBackground()
        {
            bool isExecuted = false;

            // isExecuted is captured by the closure, so the upload wait, the download wait and the
            // task wait together send at most one wait broadcast.
            Action executeIfWaitRaiseOnce = () =>
            {
                if (!isExecuted)
                {
                    OnWaitForBackground();
                    isExecuted = true;
                }
            };

            ClientSyncService.Logger.LogNotice("StopAndWaitForFinishBackground started");
            _blobBackgroundSynchronization.StopDownload();
            _blobBackgroundSynchronization.StopUpload();
            await StopBackgroundAsync();

            await _blobBackgroundSynchronization.WaitForUploadAsync(executeIfWaitRaiseOnce);
            await _blobBackgroundSynchronization.WaitForDownloadAsync(executeIfWaitRaiseOnce);
            await _blobBackgroundSynchronization.ClearBlobsFolderForDownloadAsync();

            // The task is read under the lock but awaited outside it, since C# does not allow
            // await inside a lock block.
            Task task;
            lock (_syncLock)
            {
                task = _backgroundSyncTask;
            }

            if (task != null)
            {
                executeIfWaitRaiseOnce();

                ClientSyncService.Logger.LogNotice("WaitForFinishBackground started");
                await task;
                ClientSyncService.Logger.LogNotice("WaitForFinishBackground finished");
            }


            ClientSyncService.Logger.LogNotice("StopAndWaitForFinishBackground finished");
        }

        /// <summary>
        /// True when a network is up and either mobile data is allowed or the active profile is not
        /// mobile data. For example, a mobile connection with allowMobileConnection false gives
        /// false, and Wi-Fi gives true.
        /// </summary>
        private bool IsNetworkAvailableForData(bool allowMobileConnection)
        {
            return _androidNetworkConnectivity.GetIsNetworkAvailable() && (allowMobileConnection || (!allowMobileConnection && !_androidNetworkConnectivity.IsMobileDataConnectionProfile));
        }

        /// <summary>
        /// Same rule as IsNetworkAvailableForData, kept as a separate method for blob checks.
        /// </summary>
        private bool IsNetworkAvailableForBlobs(bool allowMobileConnection)
        {
            return _androidNetworkConnectivity.GetIsNetworkAvailable() && (allowMobileConnection || (!allowMobileConnection && !_androidNetworkConnectivity.IsMobileDataConnectionProfile));
        }

        /// <summary>
        /// Awaitable form of StopBackground, used where the caller must know the cancel has been
        /// issued before waiting on tasks.
        /// </summary>
        private async Task StopBackgroundAsync()
        {
            ClientSyncService.Logger.LogNotice("StopBackgroundAsync");
            _isStopped = true;

            await Task.Run(()=>
            {
                try
                {
                    _synchronization.Cancel();
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Observes the background task's outcome, logging any exception instead of letting it go
        /// unobserved. It then clears _backgroundSyncTask and stops the service when no action is
        /// running and the blob background synchronizer is idle.
        /// </summary>
        private async void RunBackgroundSyncTask(Task backgroundSyncTask)
        {
            try
            {
                await backgroundSyncTask;
            }
            catch (Exception exception)
            {
                ClientSyncService.Logger.LogNotice("Background synchronization failed: {0}", exception.ToString());
            }
            ClientSyncService.Logger.LogNotice("Background synchronization finished.");
            lock (_syncLock)
            {
                _backgroundSyncTask = null;

                if (_runningActions == 0 && !_blobBackgroundSynchronization.IsRunning)
                {
                    ServiceStopSelf();
                }
            }
        }

        /// <summary>
        /// Runs one background data sync with background-specific handlers for package upload
        /// results and upload start/end. It sends failure and status broadcasts according to the
        /// result, and enqueues a retry worker when the failure has no HTTP status. The finally
        /// block detaches the handlers and closes an upload state left open.
        /// </summary>
        private void ExecuteSynchronization(AndroidSyncInfo androidSyncInfo, bool executeUpgrade)
        {
            try
            {
                _synchronization.PackageUploaded += HandleOnPackageUploaded;
                _synchronization.UploadingPackageFailed += HandleOnUploadedPackageFailed;
                _synchronization.Uploading += HandleOnBackgroundUploadStarted;
                _synchronization.Uploaded += HandleOnBackgroundUploadFinished;

                var result = _synchronization.Start(androidSyncInfo, false, executeUpgrade);

                // AutomaticIncremental runs do not announce a downloaded package. Other successful
                // modes do.
                if (androidSyncInfo.SyncMode != SyncMode.AutomaticIncremental && result.ReturnCode == CoreReturnCode.Success)
                {
                    HandleOnPackageDownloaded();
                }

                // No failure broadcast for Canceled, SynchronizationRunning or Success, nor for
                // network errors without an HTTP status. For example, a server error that carries
                // a status code is still reported as failed.
                if (result.ReturnCode != CoreReturnCode.Canceled 
                    && result.ReturnCode != CoreReturnCode.SynchronizationRunning
                    && result.ReturnCode != CoreReturnCode.Success 
                    && !IsNetworkError(result))
                {
                    SendBackgroundSyncFailedBroadcast( result.ReturnCode, result.ReturnCodeDetails);
                }

                if (result.ReturnCode == CoreReturnCode.Success)
                {
                    SendSyncStatusChangedBroadcast(SyncStatusAction.Data, SyncStatus.Success);
                }
                else if (!IsNetworkError(result))
                {
                    SendSyncStatusChangedBroadcast(SyncStatusAction.Data, SyncStatus.Failed);
                }

                var networkErrorDetails = string.Empty;
                if (result.NetworkCommunicationException != null)
                {
                    networkErrorDetails = ConvertReturnCodeDetailsToMessage(result);
                    // No HTTP status means no response was received, so a worker is enqueued under
                    // the stored data rule. Nothing is enqueued when the data flag is not stored.
                    if (result.NetworkCommunicationException.HttpStatusCode == null)
                    {
                        bool? allowMobileConnection = GetAllowMobileConnectionForData();
                        if (allowMobileConnection.HasValue)
                        {
                            CreateWorker(allowMobileConnection.Value);
                        }
                    }
                }

                ClientSyncService.Logger.LogNotice("Background synchronization finished. ReturnCode: {0} ReturnCodeDetails: {1}", result.ReturnCode, result.ReturnCodeDetails);
                if (!string.IsNullOrEmpty(networkErrorDetails))
                {
                    ClientSyncService.Logger.LogNotice("NetworkErrorDetails: {0}", networkErrorDetails);
                }

                SaveLastSyncResult(result);
            }
            finally
            {
                _synchronization.PackageUploaded -= HandleOnPackageUploaded;
                _synchronization.UploadingPackageFailed -= HandleOnUploadedPackageFailed;
                _synchronization.Uploading -= HandleOnBackgroundUploadStarted;
                _synchronization.Uploaded -= HandleOnBackgroundUploadFinished;
                // If Uploading fired but Uploaded did not, for example on an exception, listeners
                // still get the finished broadcast.
                if(_isBackgroundSynchronizationUploadRunning)
                {
                    _isBackgroundSynchronizationUploadRunning = false;
                    SendBackgroundUploadFinishedIntent();
                }
            }
        }

        /// <summary>
        /// Each uploaded background package moves the saved last sync date to that package's
        /// creation time.
        /// </summary>
        private void HandleOnPackageUploaded(object sender, SyncUploadPackageEventArgs e)
        {
            ClientSyncService.Logger.LogNotice("BackgroundSyncPackageUploaded {0}", e.PackageCreateDateTime);
            LastSyncDate.Save(e.PackageCreateDateTime);
            SendBackgroundSyncPackageUploadedBroadcast(e.PackageCreateDateTime);
        }

        private void HandleOnUploadedPackageFailed(object sender, SyncUploadPackageEventArgs e)
        {
            ClientSyncService.Logger.LogNotice("BackgroundSyncPackageUploadFailed {0}", e.PackageCreateDateTime);
            SendBackgroundSyncPackageUploadFailedBroadcast(e.PackageCreateDateTime);
        }

        private void HandleOnPackageDownloaded()
        {
            ClientSyncService.Logger.LogNotice("BackgroundSyncPackageDownloaded");
            SendBroadcastWithAction("ixritec.sync.client.backgroundSyncPackageDownloaded");
        }

        /// <summary>
        /// Wrapper used by Synchronize before it replaces _synchronization.
        /// </summary>
        private async Task StopAndWaitForBackgroundSynchronizationAsync()
        {
            await StopAndWaitForFinishBackground();
        }

        /// <summary>
        /// Wrapper used by Synchronize after a successful run to resume background work.
        /// </summary>
        private void ContinueBackgroundSynchronization()
        {
            ContinueBackground();
        }

        private void OnWaitForBackground()
        {
            SendBroadcastWithAction("ixritec.sync.client.waitForBackgroundSync");
        }

        /// <summary>
        /// Preference writes from here on use Apply, which commits in memory at once and writes to
        /// disk asynchronously.
        /// </summary>
        private void SaveAllowMobileConnectionForData(bool allowMobileConnection)

        {
            using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
            {
                using (var prefEditor = prefs.Edit())
                {
                    prefEditor.PutBoolean("AllowMobileConnectionForDataKey", allowMobileConnection);

                    prefEditor.Apply();
                }
            }
        }

        private void SaveAllowMobileConnectionForBlobs(bool allowMobileConnection)
        {
            using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
            {
                using (var prefEditor = prefs.Edit())
                {
                    prefEditor.PutBoolean("AllowMobileConnectionForBlobsKey", allowMobileConnection);

                    prefEditor.Apply();
                }
            }
        }

        /// <summary>
        /// Removing and putting in one editor leaves just the new value after Apply.
        /// </summary>
        private void SaveAllowExecuteUpgrade(bool allowExecuteUpgrade)
        {
            using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
            {
                using (var prefEditor = prefs.Edit())
                {
                    prefEditor.Remove("AllowExecuteUpgrade");
                    prefEditor.PutBoolean("AllowExecuteUpgrade", allowExecuteUpgrade);
                    prefEditor.Apply();
                }
            }
        }

        /// <summary>
        /// Returns null when the key was never stored or was cleared, which callers treat as
        /// skipping data upload entirely, not as false.
        /// </summary>
        private bool? GetAllowMobileConnectionForData()
        {
            bool? allowMobileConnection = null;

            using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
            {
                if (prefs.Contains("AllowMobileConnectionForDataKey"))
                {
                    allowMobileConnection = prefs.GetBoolean("AllowMobileConnectionForDataKey", false);
                }
            }

            return allowMobileConnection;
        }

        /// <summary>
        /// Null when absent, so ProcessUploadPackages skips blob transfers until a background call
        /// stores the flag.
        /// </summary>
        private bool? GetAllowMobileConnectionForBlobs()
        {
            bool? allowMobileConnection = null;

            using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
            {
                if (prefs.Contains("AllowMobileConnectionForBlobsKey"))
                {
                    allowMobileConnection = prefs.GetBoolean("AllowMobileConnectionForBlobsKey", false);
                }
            }

            return allowMobileConnection;
        }

        private bool GetAllowExecuteUpgrade()
        {
            bool allowExecuteUpgrade = false;

            using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
            {
                if (prefs.Contains("AllowExecuteUpgrade"))
                {
                    allowExecuteUpgrade = prefs.GetBoolean("AllowExecuteUpgrade", false);
                }
            }

            return allowExecuteUpgrade;
        }

        private void SaveDebugMode(bool debugMode)
        {
            using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
            {
                using (var prefEditor = prefs.Edit())
                {
                    prefEditor.PutBoolean("DebugModeKey", debugMode);

                    prefEditor.Apply();
                }
            }
        }

        private bool GetDebugMode()
        {
            bool debugMode = false;

            using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
            {
                if (prefs.Contains("DebugModeKey"))
                {
                    debugMode = prefs.GetBoolean("DebugModeKey", false);
                }
            }

            return debugMode;
        }
        
        /// <summary>
        /// Removes the stored connection, credential, certificate alias, user and session values,
        /// plus the password held by the security key handler. The mobile-connection flags are
        /// removed only when removeMobileConnections is true. The shared semaphore keeps this from
        /// interleaving with BackgroundUploadBlob's create-and-save.
        /// </summary>
        private async Task RemoveSharedPreferencesAsync(bool removeMobileConnections = true)
        {
            try
            {
                await _sharedPreferencesSemaphore.WaitAsync();
                using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
                {
                    using (var prefEditor = prefs.Edit())
                    {
                        if (removeMobileConnections)
                        {
                            prefEditor.Remove("AllowMobileConnectionForDataKey");
                            prefEditor.Remove("AllowMobileConnectionForBlobsKey");
                        }

                        prefEditor.Remove("ConnectionStringKey");
                        prefEditor.Remove("ServerUriKey");
                        prefEditor.Remove("BaseUriKey");
                        prefEditor.Remove("BlobsFolderPathKey");
                        prefEditor.Remove("ServerAuthLoginKey");
                        prefEditor.Remove("ServerAuthPassKey");
                        await _securityKeysHandler.RemoveValueAsync("ServerAuthPassKey");
                        prefEditor.Remove("CertificateAliasKey");
                        prefEditor.Remove("UserIdKey");
                        prefEditor.Remove("UserSessionId");
                        prefEditor.Apply();
                    }
                }
            }
            finally
            {
                _sharedPreferencesSemaphore.Release();
            }
        }

        /// <summary>
        /// Reports the end of download-package processing with its code. Details are attached only
        /// when non-empty.
        /// </summary>
        private void SendProcessDownloadPackageEndBroadcast(int returnCode, string returnDetails)
        {
            var intent = new Intent("ixritec.sync.client.processDownloadPackageEnd");
            intent.PutExtra("returnCode", returnCode);

            if (AreThereReturnDetails(returnDetails))
            {
                intent.PutExtra("returnDetails", returnDetails);
            }

            _explicitBroadcastSender.Send(intent);
        }

        /// <summary>
        /// Details are always attached, even when null, unlike the end broadcasts that skip empty
        /// details.
        /// </summary>
        private void SendBackgroundSyncFailedBroadcast(int returnCode, string returnDetails)
        {
            var intent = new Intent("ixritec.sync.client.backgroundSyncFailed");
            intent.PutExtra("returnCode", returnCode);
            intent.PutExtra("returnDetails", returnDetails);
            _explicitBroadcastSender.Send(intent);
        }

        /// <summary>
        /// The time is sent as milliseconds since the Unix epoch in UTC. ToUniversalTime treats an
        /// unspecified kind as local. For example, 1970-01-01 00:00:01 UTC gives 1000.
        /// </summary>
        private void SendBackgroundSyncPackageUploadedBroadcast(DateTime createdDateTime)
        {
            var intent = new Intent("ixritec.sync.client.backgroundSyncPackageUploaded");
            long milliseconds = Convert.ToInt64(createdDateTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
            intent.PutExtra("createdDateTime", milliseconds);
            _explicitBroadcastSender.Send(intent);
        }

        private void SendBackgroundSyncPackageUploadFailedBroadcast(DateTime createdDateTime)
        {
            var intent = new Intent("ixritec.sync.client.backgroundSyncPackageUploadFailed");
            long milliseconds = Convert.ToInt64(createdDateTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
            intent.PutExtra("createdDateTime", milliseconds);
            _explicitBroadcastSender.Send(intent);
        }

        private void SendBackgroundUploadBlobFailedBroadcast(int returnCode, string returnDetails)
        {
            var intent = new Intent("ixritec.sync.client.backgroundUploadBlobFailed");
            intent.PutExtra("returnCode", returnCode);
            intent.PutExtra("returnDetails", returnDetails);
            _explicitBroadcastSender.Send(intent);
        }

        /// <summary>
        /// Counts a running action under _syncLock. On the very first call it creates and acquires
        /// the partial wake lock and high-performance wifi lock, which later actions reuse rather
        /// than acquire again.
        /// </summary>
        private void StartAction()
        {
            lock (_syncLock)
            {
                if(!_isLockInitialized)
                {
                    var powerManager = (PowerManager)_context.GetSystemService(Context.PowerService);
                    var wifiManager = (WifiManager)_context.GetSystemService(Context.WifiService);

                    _wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, "Ixritec Synchronization Wake Lock");
                    _wifiLock = wifiManager.CreateWifiLock(WifiMode.FullHighPerf, "Ixritec Synchronization Wifi Lock");

                    _wakeLock.Acquire();
                    _wifiLock.Acquire();
                    _isLockInitialized = true;
                }

                _runningActions++;
            }


        }

        /// <summary>
        /// Releases the locks that StartAction acquired, ignoring any exception the release throws.
        /// </summary>
        public void DisposeLock()
        {
            try
            {
                if (_wifiLock != null)
                {
                    _wifiLock.Release();
                }

                if (_wakeLock != null)
                {
                    _wakeLock.Release();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Balances StartAction. When the count reaches zero with no background sync task and an
        /// idle blob background synchronizer, the service stops itself.
        /// </summary>
        private void EndAction()
        {
            lock (_syncLock)
            {
                _runningActions--;

                if (_runningActions == 0 && _backgroundSyncTask == null && !_blobBackgroundSynchronization.IsRunning)
                {
                    ServiceStopSelf();
                }
            }
        }

        /// <summary>
        /// True only for a network exception without an HTTP status, meaning no server response. A
        /// result without a network exception is never a network error.
        /// </summary>
        private bool IsNetworkError(SyncResult syncResult)
        {
            if(syncResult.NetworkCommunicationException != null)
            {
                return syncResult.NetworkCommunicationException.HttpStatusCode == null;
            }

            return false;
        }

        /// <summary>
        /// Blocks until blobs changed since the last saved sync date are uploaded, using the run's
        /// token. It does nothing when no sync date was saved.
        /// </summary>
        private void UploadBlobsForUploadedData(string serverUri, AndroidSyncInfo syncInfo)
        {
            var networkParams = CreateFilesSynchronizationNetworkParams(syncInfo);

            var lastSyncTime = LastSyncDate.Get();

            if (lastSyncTime.HasValue)
            {
                _blobBackgroundSynchronization.UploadBlobsBeforeFullSync(lastSyncTime.Value, Guid.Parse(syncInfo.Parameters["UserSessionId"]), serverUri, networkParams, _downloadUploadBlobsCancellationToken.Token).Wait();
            }
        }

        /// <summary>
        /// Runs synchronously despite its name. If a download package is pending, it stops and
        /// waits for blob downloads, clears their folder and applies the package with
        /// database-upgrade broadcasts. It then prepares the blobs the package references and
        /// restarts background downloads. With nothing pending it does nothing.
        /// </summary>
        private void ProccessNotProcessedDownloadPackageAsync(AndroidSyncInfo syncInfo, bool allowMobileConnectionForBlobs, bool debugMode, bool sendProcessedBroadcast, bool executeUpgrade)
        {
            if (_synchronization.ExistsNotProcessedDownloadPackage())
            {
                _blobBackgroundSynchronization.StopDownload();
                _blobBackgroundSynchronization.WaitForDownloadAsync(null).Wait();
                _blobBackgroundSynchronization.ClearBlobsFolderForDownloadAsync().Wait();

                try
                {
                    _synchronization.DatabaseUpgrading += HandleOnSynchronizationDatabaseUpgrading;
                    _synchronization.DatabaseUpgraded += HandleOnSynchronizationDatabaseUpgraded;
                    RemuiStartupDispatcher.Instance.ExecuteAsync(async cancellationToken => _synchronization.ProcessDownloadPackage(syncInfo.ConnectionString, syncInfo.Key, executeUpgrade, false)).Wait();
                }
                finally
                {
                    _synchronization.DatabaseUpgrading -= HandleOnSynchronizationDatabaseUpgrading;
                    _synchronization.DatabaseUpgraded -= HandleOnSynchronizationDatabaseUpgraded;
                }

                if (sendProcessedBroadcast)
                {
                    SendProcessDownloadPackageEndBroadcast(CoreReturnCode.Success, null);
                }

                IFolder folderWithBlobs = new AndroidFolder(syncInfo.BlobsFolderPath);
                RemuiStartupDispatcher.Instance.ExecuteAsync(async cancellationToken => _blobBackgroundSynchronization.PrepareMissingBlobsForDownloadAsync(folderWithBlobs, syncInfo.ConnectionString, syncInfo.Key).Wait()).Wait();

                _blobBackgroundSynchronization.ContinueDownload();

                _blobBackgroundSynchronization.DownloadBlobs(folderWithBlobs,
                    Guid.Parse(syncInfo.Parameters["UserSessionId"]),
                    syncInfo.BaseUri,
                    CreateFilesSynchronizationNetworkParams(syncInfo),
                    allowMobileConnectionForBlobs, debugMode);
            }
        }
        
        /// <summary>
        /// Reads the whole file into one array sized from FileInfo.Length. A missing file throws
        /// from OpenRead.
        /// </summary>
        public byte[] FileToByteArray(string fileName)
        {
            byte[] buff = null;
            using (FileStream fs = File.OpenRead(fileName))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    long numBytes = new FileInfo(fileName).Length;
                    buff = br.ReadBytes((int)numBytes);
                }
            }

            return buff;
        }

        /// <summary>
        /// Called by the blob background synchronizer when its work ends. It stops the service when
        /// no action is running and no background sync task is recorded.
        /// </summary>
        private void BlobBackgroundSynchronizationOnAllBackgroundActionFinished(object sender, EventArgs eventArgs)
        {
            lock (_syncLock)
            {
                if (_runningActions == 0 && _backgroundSyncTask == null)
                {
                    ServiceStopSelf();
                }
            }
        }

        private void BlobBackgroundSynchronizationOnDownloadBlobsSuccessful(object sender, EventArgs e)
        {
            SendSyncStatusChangedBroadcast(SyncStatusAction.DownloadBlobs, SyncStatus.Success);
        }

        private void BlobBackgroundSynchronizationOnDownloadBlobsFailed(object sender, EventArgs e)
        {
            SendSyncStatusChangedBroadcast(SyncStatusAction.DownloadBlobs, SyncStatus.Failed);
        }

        private void BlobBackgroundSynchronizationOnUploadBlobsSuccessful(object sender, EventArgs e)
        {
            SendSyncStatusChangedBroadcast(SyncStatusAction.UploadBlobs, SyncStatus.Success);
        }

        private void BlobBackgroundSynchronizationOnUploadBlobsFailed(object sender, EventArgs e)
        {
            SendSyncStatusChangedBroadcast(SyncStatusAction.UploadBlobs, SyncStatus.Failed);
        }

        /// <summary>
        /// Action and status go out as their integer enum values, so receivers must use the same
        /// numbering.
        /// </summary>
        private void SendSyncStatusChangedBroadcast(SyncStatusAction syncStatusAction, SyncStatus syncStatus)
        {
            var intent = new Intent("ixritec.sync.client.syncStatusChanged");
            intent.PutExtra("syncAction", (int)syncStatusAction);
            intent.PutExtra("syncStatus", (int)syncStatus);
            _explicitBroadcastSender.Send(intent);
        }

        private void SetIsSyncRunning(bool isSyncRunning)
        {
            lock (_syncRunningSyncLock)
            {
                _isSyncRunning = isSyncRunning;
            }
        }

        /// <summary>
        /// Errors worth reporting in the next sync are stored with the session id and a short
        /// message, but only when a session id exists. A success clears them. For example, an
        /// UploadFailure with a session stores "Problem with uploading data.", while other failures
        /// leave earlier entries unchanged.
        /// </summary>
        internal void SaveLastSyncResult(SyncResult result)
        {
            if (result.SessionId != null && IsErrorToSendInNexetSync(result))
            {
                var messageToSend = ConvertReturnCodeDetailsToMessage(result);
                var syncSessionId = result.SessionId.Value;
                SaveLastSynchronizationDataErrorSessionId(syncSessionId);
                SaveLastSynchronizationDataErrorDetails(messageToSend);
            }
            else if (result.ReturnCode == CoreReturnCode.Success)
            {
                DeleteLastSynchronizationDataErrorSessionIdAndDetails();
            }
        }

        /// <summary>
        /// Network exceptions of any kind plus download and upload failures count as errors to
        /// carry into the next sync.
        /// </summary>
        private bool IsErrorToSendInNexetSync(SyncResult syncResult)
        {
            return syncResult.NetworkCommunicationException != null || syncResult.ReturnCode == CoreReturnCode.DownloadFailure || syncResult.ReturnCode == CoreReturnCode.UploadFailure;
        }

        /// <summary>
        /// Returns a fixed user-facing message for network, download and upload failures, and null
        /// for any other result.
        /// </summary>
        internal string ConvertReturnCodeDetailsToMessage(SyncResult syncResult)
        {
            string errorMessage = null;
            if (syncResult.NetworkCommunicationException != null)
            {
                if (syncResult.NetworkCommunicationException.HttpStatusCode != null)
                {
                    errorMessage = "Synchronization failed due to server error.";
                }
                else
                {
                    errorMessage = "No Internet connection.";
                }
            }
            else if (syncResult.ReturnCode == CoreReturnCode.DownloadFailure)
            {
                errorMessage = "Problem with downloading data.";
            }
            else if (syncResult.ReturnCode == CoreReturnCode.UploadFailure)
            {
                errorMessage = "Problem with uploading data.";
            }

            return errorMessage;
        }

        private void SaveLastSynchronizationDataErrorSessionId(Guid sessionId)
        {
            using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
            {
                using (var prefEditor = prefs.Edit())
                {
                    prefEditor.PutString("LastSynchronizationDataErrorSessionId", sessionId.ToString());
                    prefEditor.Apply();
                }
            }
        }

        private void SaveLastSynchronizationDataErrorDetails(string errorCode)
        {
            using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
            {
                using (var prefEditor = prefs.Edit())
                {
                    prefEditor.PutString("LastSynchronizationDataErrorDetails", errorCode);
                    prefEditor.Apply();
                }
            }
        }

        private void DeleteLastSynchronizationDataErrorSessionIdAndDetails()
        {
            using (var prefs = Application.Context.GetSharedPreferences(AndroidSyncSharedPreferencesName, FileCreationMode.Private))
            {
                using (var prefEditor = prefs.Edit())
                {
                    prefEditor.Remove("LastSynchronizationDataErrorSessionId");
                    prefEditor.Remove("LastSynchronizationDataErrorDetails");
                    prefEditor.Apply();
                }
            }
        }

        /// <summary>
        /// Background upload state handlers raise or clear the running flag and broadcast the
        /// matching start or finish action.
        /// </summary>
        private void HandleOnBackgroundUploadStarted(object sender, EventArgs e)
        {
            _isBackgroundSynchronizationUploadRunning = true;
            SendBackgroundUploadStartedIntent();
        }

        private void HandleOnBackgroundUploadFinished(object sender, EventArgs e)
        {
            _isBackgroundSynchronizationUploadRunning = false;
            SendBackgroundUploadFinishedIntent();
        }

        private void SendBackgroundUploadStartedIntent()
        {
            var intent = new Intent("ixritec.sync.client.backgroundSyncUploadStarted");
            _explicitBroadcastSender.Send(intent);
        }

        private void SendBackgroundUploadFinishedIntent()
        {
            var intent = new Intent("ixritec.sync.client.backgroundSyncUploadFinished");
            _explicitBroadcastSender.Send(intent);
        }
        
        /// <summary>
        /// Upgrade handlers forward script download and database upgrade stages as broadcasts. The
        /// database ones are also used while applying download packages.
        /// </summary>
        private void HandleOnSynchronizationUpgradeScriptDownloading(object sender, EventArgs e)
        {
            SendBroadcastWithAction("ixritec.sync.client.upgradeDataDownloading");
        }

        private void HandleOnSynchronizationUpgradeScriptDownloaded(object sender, EventArgs e)
        {
            SendBroadcastWithAction("ixritec.sync.client.upgradeDataDownloaded");
        }

        private void HandleOnSynchronizationDatabaseUpgrading(object sender, EventArgs e)
        {
            SendBroadcastWithAction("ixritec.sync.client.databaseUpgrading");
        }

        private void HandleOnSynchronizationDatabaseUpgraded(object sender, EventArgs e)
        {
            SendBroadcastWithAction("ixritec.sync.client.databaseUpgraded");
        }
    }
}
