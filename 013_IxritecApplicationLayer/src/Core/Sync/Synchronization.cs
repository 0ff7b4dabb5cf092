/*
 * Runs the app's manual synchronizations with the server: full, normal and upload-only. It drives
 * the shared sync engine, a blob transfer helper and several local stores, all reached through
 * ApplicationSessionContext. Each entry point first cancels blob transfers left over from an
 * earlier run and takes the static semaphore of SynchronizationRepository. Inside it stops the
 * application layer and background synchronization, moves blobs and packages, restarts the
 * application layer, and then releases the semaphore. Afterwards it clears caches, logs, stores
 * the result and resumes background sync. Engine progress events are re-raised as this class's own
 * events on the UI context, and for full and normal syncs the blob and sales-folder downloads run
 * after the semaphore is released.
 */
using Ixritec.Updater.Contract;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Implementations.IO;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.Database;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.IssueReporter.Core;
using DalleZo.RouteOptimizerService.Contract;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.FactSheet;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Messages;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Monitorings.Import;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.ApplicationLayer.SalesFolder;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.OperationLogs;
using Ixritec.ApplicationLayer.SalesFolder.Data;
using Ixritec.Sync.Client.Core;
using Ixritec.Sync.Contract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Logger = DalleZo.Core.Implementations.Logging.Logger;
using OperationLog = Ixritec.BusinessLayer.OperationLogs.OperationLog;
using Token = Ixritec.ApplicationLayer.Core.Security.Token;

namespace Ixritec.ApplicationLayer.Core.Sync
{
    /// <summary>
    /// Per-run state lives in fields: the cancel flag, the sync type, the cancellation source and
    /// the sales-folder counters. Each sync overwrites it at its start, so overlapping calls on one
    /// instance share it. The semaphore only serialises the middle phase of a run.
    /// </summary>
    public class Synchronization : ISynchronization, IDisposable
    {
        /// <summary>
        /// Return code placed in DownloadBlobsResult when the blob download throws anything other
        /// than TaskCanceledException or DownloadingBlobException.
        /// </summary>
        public const int DownloadingBlobsFailure = 20;
        /// <summary>
        /// Return code that UploadBlobsAsync gives when the upload throws anything other than
        /// TaskCanceledException; the entry points then skip the engine run.
        /// </summary>
        public const int UploadingBlobsFailure = 21;
        /// <summary>
        /// Returned by UploadBlobsAsync both when _isCancelled is already set, so nothing starts,
        /// and when the transfer throws TaskCanceledException.
        /// </summary>
        public const int UploadBlobsCanceled = 5001;
        /// <summary>
        /// Used as the starting value in DownloadBlobsAsync, so a run cancelled before the download
        /// begins reports this code, as does a TaskCanceledException.
        /// </summary>
        public const int DownloadBlobsCanceled = 5002;
        /// <summary>
        /// Zero means success for the blob steps, the engine results wrapped in CoreSyncResult and
        /// CanExecuteFullSync alike.
        /// </summary>
        private const int SuccessCode = 0;

        private readonly IDbConnectionFactory _sqliteConnectionFactory;
        private readonly IFactSheetLocalStorageService _factSheetLocalStorageService;
        private readonly ISalesFolderLocalStorageService _salesFolderLocalStorageService;
        private readonly DbInfo _dbInfo;
        private readonly SynchronizationRepository _synchronizationRepository;
        private readonly IOperationLog _operationLog;
        /// <summary>
        /// Set once the engine handlers are attached. It guards the unsubscription in Dispose and
        /// the engine Cancel call in CancelCurrentlyRunningSync, so neither touches the engine for
        /// an instance that never used it.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Reset to false at the start of every sync and set to true by CancelCurrentlyRunningSync.
        /// It is checked before the blob transfers, the engine run and the sales-folder download,
        /// so a cancel between steps skips the remaining ones.
        /// </summary>
        private bool _isCancelled;
        /// <summary>
        /// Token source of this instance's current run; it is replaced at each sync start and
        /// cancelled by CancelCurrentlyRunningSync.
        /// </summary>
        private CancellationTokenSource _downloadUploadBlobsCancellationToken;
        /// <summary>
        /// Static, so a sync started on any instance can cancel blob transfers still running from
        /// the previous one, including downloads that continue after that run released the
        /// semaphore.
        /// </summary>
        private static CancellationTokenSource _currentDownloadUploadBlobsCancellationToken;
        /// <summary>
        /// Copied into every state-changed event argument; it switches from UploadOnly to Full
        /// midway through a full sync with forced upload.
        /// </summary>
        private SynchronizationType _synchronizationType;
        /// <summary>
        /// Operation log entry written when a normal or upload-only sync starts; the end entry
        /// references it and then clears it.
        /// </summary>
        private OperationLog _startSyncOperationLog;
        /// <summary>
        /// Created only when the repository reports sales-folder documents to download; completed
        /// by the download manager's status events.
        /// </summary>
        private TaskCompletionSource<bool> _salesFolderDownloadTaskCompletionSource;
        /// <summary>
        /// Total announced by the repository callback; it is the upper bound used for clamping the
        /// progress reports.
        /// </summary>
        private int _salesFolderDocumentCount;
        /// <summary>
        /// Incremented on every finished document download and reset to zero before each
        /// sales-folder download.
        /// </summary>
        private int _downloadedSalesFolderDocumentCount;

        /// <summary>
        /// Production constructor that takes the connection factory from the session context and
        /// creates its own storage and operation-log services.
        /// </summary>
        public Synchronization()
            : this(
                ApplicationSessionContext.Instance.ConnectionFactory,
                new FactSheetLocalStorageService(),
                new SalesFolderLocalStorageService(),
                new Ixritec.ApplicationLayer.OperationLogs.OperationLog())
        {
        }

        /// <summary>
        /// Lets the storage services, the operation log and the connection factory used for the
        /// temporary full-sync database be supplied from outside. DbInfo and
        /// SynchronizationRepository are always created here.
        /// </summary>
        internal Synchronization(
            IDbConnectionFactory sqliteConnectionFactory,
            IFactSheetLocalStorageService factSheetLocalStorageService,
            ISalesFolderLocalStorageService salesFolderLocalStorageService,
            IOperationLog operationLog)
        {
            _sqliteConnectionFactory = sqliteConnectionFactory;

            _factSheetLocalStorageService = factSheetLocalStorageService;
            _salesFolderLocalStorageService = salesFolderLocalStorageService;
            _dbInfo = new DbInfo();
            _synchronizationRepository = new SynchronizationRepository();
            _operationLog = operationLog;
            // Starting value only; every entry point sets the type again before raising any event.
            _synchronizationType = SynchronizationType.Full;
        }

        /// <summary>
        /// Engine-driven events are re-raised from the engine's events of the same name.
        /// UploadingBlobs, UploadedBlobs, DownloadingBlobs and DownloadedBlobs are raised directly
        /// by the blob transfer methods. WaitForBackground fires while the run waits for background
        /// synchronization to stop.
        /// </summary>
        public event EventHandler<SynchronizationStateChangedEventHandler> SynchronizationBeginning;
        public event EventHandler<SynchronizationStateChangedEventHandler> SynchronizationBeginned;
        public event EventHandler<SynchronizationStateChangedEventHandler> Uploading;
        public event EventHandler<SynchronizationStateChangedEventHandler> Uploaded;
        public event EventHandler UploadingBlobs;
        public event EventHandler UploadedBlobs;
        public event EventHandler<SynchronizationStateChangedEventHandler> Downloading;
        public event EventHandler<SynchronizationStateChangedEventHandler> Downloaded;
        public event EventHandler DownloadingBlobs;
        public event EventHandler DownloadedBlobs;
        public event EventHandler<SynchronizationStateChangedEventHandler> AddedToWaitQueue;
        public event EventHandler<SynchronizationStateChangedEventHandler> WaitForBackground;
        public event EventHandler<SynchronizationStateChangedEventHandler> UpgradeScriptDownloading;
        public event EventHandler<SynchronizationStateChangedEventHandler> UpgradeScriptDownloaded;
        public event EventHandler<SynchronizationStateChangedEventHandler> DatabaseUpgrading;
        public event EventHandler<SynchronizationStateChangedEventHandler> DatabaseUpgraded;
        /// <summary>
        /// Raised once for each blob the blob download finishes, wrapping the helper's own event
        /// argument.
        /// </summary>
        public event EventHandler<SynchronizationBlobDownloadedEventHandler> BlobDownloaded;
        /// <summary>
        /// Reports sales-folder progress as a downloaded count and a total, with the count clamped
        /// to the total.
        /// </summary>
        public event EventHandler<SynchronizationSalesFolderDownloadedEventArgs> SalesFolderDownloaded;

        public string ServerBasePath
        {
            // Read from the session context on each access, so it follows any change made there.
            get { return ApplicationSessionContext.Instance.ServerBasePath; }
        }

        /// <summary>
        /// Read from LastSyncDate storage on each access. It is written by a successful upload-only
        /// sync, the forced upload step of a full sync, and ProcessDownloadDataAsync.
        /// </summary>
        public DateTime? LastSuccessfulUploadSyncDateTime
        {
            get => LastSyncDate.GetLastSuccessfulUploadDateTime();
        }

        /// <summary>
        /// Written only by ProcessDownloadDataAsync after a successful engine run of a full or
        /// normal sync.
        /// </summary>
        public DateTime? LastSuccessfulDownloadSyncDateTime
        {
            get => LastSyncDate.GetLastSuccessfulDownloadDateTime();
        }

        /// <summary>
        /// Rebuilds the local database from the server in a temporary file and copies it over the
        /// live database on success. When allowUpload is true and the session forces it, local
        /// changes are uploaded first. Returns the combined engine and blob results; the blob
        /// download result is attached after the semaphore is released.
        /// </summary>
        public async Task<SynchronizationResult> FullSync(bool allowUpload)
        {
            // Runs before the new token source is stored, so only the previous run's transfers are
            // cancelled.
            CancelPreviousCurrentlyRunningDownloadingBlobs();
            _synchronizationType = SynchronizationType.Full;
            _isCancelled = false;
            Logger logger = ApplicationSessionContext.Instance.Logger;
            
            await logger.LogNoticeAsync("Full synchronization started");
            // The same source is kept per instance, for CancelCurrentlyRunningSync, and
            // statically, for the next sync on any instance.
            _downloadUploadBlobsCancellationToken = new CancellationTokenSource();
            _currentDownloadUploadBlobsCancellationToken = _downloadUploadBlobsCancellationToken;
            Token token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            // Stays null when no forced upload is done; CanExecuteFullSync treats null as
            // permission to proceed.
            SynchronizationResult result = null;
            var isDownloadPackageProcessed = false;
            // Stays null unless the full sync succeeds, in which case DownloadBlobsAsync leaves
            // the blob result unset.
            HashSet<string> blobsForDownload = null;

            try
            {
                // Serialises the stop, transfer and restart phase with other users of the same
                // static semaphore; the finally block releases it even if a step throws.
                await SynchronizationRepository.SemaphoreSlim.WaitAsync();

                // The application layer and background sync are stopped before any data moves, so
                // nothing writes to the database during the sync.
                await _synchronizationRepository.StopApplicationLayerAsync();
                await StopAndWaitForBackgroundSynchronizationAsync();
                // Called before the background sync object is disposed, because that object is
                // what uploads its pending blobs here.
                await UploadBlobsForUploadedDataAsync(_downloadUploadBlobsCancellationToken.Token);

                // After this point BackgroundSynchronization is recreated only by
                // SetBackgroundSynchronizationAsync, which runs only when a synchronized user
                // exists.
                ApplicationSessionContext.Instance.DisposeBackgroundSynchronization();
                
                var createdUploadPackage = false;
                
                if (allowUpload && ApplicationSessionContext.Instance.IsUploadDataBeforeFullSyncForced)
                {
                    // Events raised during the forced upload carry UploadOnly; the type is set
                    // back to Full before the full sync starts.
                    _synchronizationType = SynchronizationType.UploadOnly;
                    var uploadOnlySyncInfo = await _synchronizationRepository.CreateSyncInfoAsync(token, SyncMode.ManualUploadOnly);
                    // A download package left unprocessed by an earlier run is applied before
                    // uploading; the flag later decides whether the application layer reloads
                    // downloaded data.
                    isDownloadPackageProcessed = await ProcessNotProcessedDonwloadPackagesAsync(uploadOnlySyncInfo.ConnectionString, uploadOnlySyncInfo.Key);
                    int uploadBlobsResult = await UploadBlobsAsync(uploadOnlySyncInfo.ConnectionString, uploadOnlySyncInfo.Key, token.SessionId, _downloadUploadBlobsCancellationToken.Token);
                    // The blob upload code becomes the provisional result; 21 or 5001 here blocks
                    // the engine run and also the full sync unless its details allow it.
                    result = new SynchronizationResult(new CoreSyncResult(uploadBlobsResult));

                    if (result.CoreSyncResult.ReturnCode == SuccessCode && !_isCancelled)
                    {
                        // Engine handlers must be attached before the engine starts so its
                        // progress events reach subscribers of this class.
                        InitializeSyncEngineIfNecessary();
                        // The upload package is built from local changes before SynchronizeAsync,
                        // so the engine has data to send.
                        ApplicationSessionContext.Instance.SynchronizationEngine.CreateUploadPackage(uploadOnlySyncInfo.ConnectionString, uploadOnlySyncInfo.Key, uploadOnlySyncInfo.SyncMode, true);
                        createdUploadPackage = true;
                        var synchronizeResult = await SynchronizeAsync(uploadOnlySyncInfo);
                        result = new SynchronizationResult(new CoreSyncResult(synchronizeResult));

                        if (result.CoreSyncResult.ReturnCode == SuccessCode)
                        {
                            // Only the upload date is saved, because this run downloads nothing.
                            LastSyncDate.SaveUpload(CurrentDateTime.Instance.Get());
                        }
                    }
                }

                // The full sync runs when no forced upload happened, when the upload succeeded, or
                // when its details are ErrorDetails4004 or ErrorDetails4007. Any other failure of
                // the upload step ends the run here with that result.
                if (CanExecuteFullSync(result))
                {
                    _synchronizationType = SynchronizationType.Full;
                    // A fresh temporary database is created before the sync info, so the full-sync
                    // engine run starts from an empty schema.
                    await PrepareTempDatabaseForFullSync();
                    InitializeSyncEngineIfNecessary();
                    var syncInfo = await _synchronizationRepository.CreateSyncInfoAsync(token, SyncMode.Full);
                    var synchronizeResult = await SynchronizeAsync(syncInfo);
                    result = new SynchronizationResult(new CoreSyncResult(synchronizeResult));

                    // Applies the downloaded package and records the download and upload dates
                    // only when the engine returned zero.
                    await ProcessDownloadDataAsync(result, syncInfo, true);

                    if (result.CoreSyncResult.ReturnCode == SuccessCode)
                    {
                        BlobSynchronization blobSynchronization = CreateBlobSynchronization();
                        // Blob names are read from the sync info's database before it is copied,
                        // and downloaded later, outside the semaphore.
                        blobsForDownload = blobSynchronization.GetBlobsForDownload(syncInfo.ConnectionString, syncInfo.Key);
                        // The live database is overwritten only after a successful run; on failure
                        // the current database is kept.
                        await CopyDatabaseFromTemp();
                        // A fresh full sync resets the upload warning flag that
                        // WasLastSyncWithWarning checks.
                        LastSyncStatus.SaveLastSynchronizationUploadBlobStatus(true);
                        ApplicationSessionContext.Instance.SetIsAnotherUserSynchronized(false);
                    }

                    // Removed whether or not the run succeeded, so a failed attempt leaves no
                    // temporary file behind.
                    await DeleteTempDatabase();
                }

                // The first flag is true when the sync succeeded or an earlier download package
                // was applied; the second is true when the sync succeeded or an upload package was
                // built.
                await _synchronizationRepository.StartApplicationLayerAsync(
                    result.CoreSyncResult.ReturnCode == SuccessCode || isDownloadPackageProcessed,
                    result.CoreSyncResult.ReturnCode == SuccessCode || createdUploadPackage);
            }
            finally
            {
                SynchronizationRepository.SemaphoreSlim.Release();
            }

            // In-memory caches built from the old database are cleared only after a successful
            // rebuild.
            if (result.CoreSyncResult.ReturnCode == SuccessCode)
            {
                // Clear all cached data in Gamification context
                await GamificationManager.Instance.ClearAllGamificationDataAsync();

                // Clear all game events in Gamification Timeline Manager
                await GamificationTimelineManager.Instance.ClearAllGameEventsAsync();

                // Clear all cached data in monitoring import photo repository
                await MonitoringImportPhotoRepository.Instance.ClearActivityContextAsync();
            }

            // Runs outside the semaphore; it clears caches when new data arrived either through
            // the full sync or through the leftover download package.
            await _synchronizationRepository.ClearCachesAfterDownloadDataProcessed(result.CoreSyncResult.ReturnCode == SuccessCode || isDownloadPackageProcessed);
            await _synchronizationRepository.SaveLastSyncLanguageToAppSettings(result.CoreSyncResult.ReturnCode == SuccessCode);

            if (result.CoreSyncResult.ReturnCode == SuccessCode)
            {
                var userRepository = new UserRepository();

                // Without a synchronized user the local clean-up is skipped and the caller is told
                // through SynchronizedUserMissing.
                if (await userRepository.HasAnySynchronizedUser())
                {
                    // Locally stored fact sheets and sales-folder documents are removed so they
                    // can be fetched again for the new data set.
                    await _factSheetLocalStorageService.RemoveFactSheetsAsync();
                    await _salesFolderLocalStorageService.RemoveAllDocumentsAsync();
                    User user = await userRepository.GetSynchronizedUser();
                    // Answer ids still present in the rebuilt database; answers and uploaded files
                    // not in this set are deleted next.
                    HashSet<int> answerIds = await GetAnswerIdsAsync(user);

                    await DigitalMerchandizingDataStorage.Instance.DeleteUnunsedAnswersAsync(answerIds);
                    await ApplicationSessionContext.Instance.DirUploader.DeleteUnusedFilesAsync(answerIds);

                    // Recreates the background synchronization that was disposed earlier in this
                    // run.
                    await ApplicationSessionContext.Instance.SetBackgroundSynchronizationAsync();
                    await HiddenTripItemStorage.Instance.DeleteAllHiddenActivitiesAsync();
                    // Full sync writes no start entry, so the end entry references whatever
                    // _startSyncOperationLog holds at this point.
                    await SetEndSyncOperationLogAsync(result);
                    var messageConversationPresenter = new MessageConversationPresenter(await userRepository.GetSynchronizedUser());
                    messageConversationPresenter.RemoveAllHiddenMessageConversationsForNotification();
                    // The true argument is passed only from FullSync; normal and upload-only syncs
                    // pass false.
                    RecommendationsDownloadManager.Instance.DownloadDocumentsInternal(await userRepository.GetSynchronizedUser(), true);
                }
                else
                {
                    // The rebuild succeeded, but no user is bound to the data, so user-specific
                    // clean-up and background sync are not set up.
                    result.SynchronizedUserMissing = true;
                }
            }

            await LogSyncResult(result, logger, SyncMode.Full);
            _synchronizationRepository.SaveLastSyncResult(result);
            // Runs after the semaphore is released. It fills result.DownloadBlobsResult only when
            // blobsForDownload is not null, that is after a successful sync.
            await DownloadBlobsAndDocumentsAsync(result, token, blobsForDownload);
            // Continue is a no-op when no background synchronization exists, as after a run
            // without a synchronized user.
            ContinueBackgroundSynchronization();
            return result;
        }

        /// <summary>
        /// Uploads local changes and downloads server changes into the live database, then fetches
        /// the new blobs and sales-folder documents. The upload package is built only when the blob
        /// upload succeeds and the run is not cancelled.
        /// </summary>
        public async Task<SynchronizationResult> NormalSync()
        {
            CancelPreviousCurrentlyRunningDownloadingBlobs();
            _synchronizationType = SynchronizationType.Normal;

            // Checked after the previous blob transfers are cancelled but before the semaphore or
            // any log entry, so a refused call changes nothing else.
            if (_synchronizationRepository.IsSynchronizationRestricted())
            {
                throw new InvalidOperationException("Normal sync on test site is not allowed.");
            }

            _isCancelled = false;
            var createdUploadPackage = false;
            Logger logger = ApplicationSessionContext.Instance.Logger;
            await logger.LogNoticeAsync("Normal synchronization started");
            // The start entry is stored in _startSyncOperationLog and referenced later by
            // SetEndSyncOperationLogAsync.
            await SetStartSyncOperationLogAsync();

            _downloadUploadBlobsCancellationToken = new CancellationTokenSource();
            _currentDownloadUploadBlobsCancellationToken = _downloadUploadBlobsCancellationToken;
            Token token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            HashSet<string> blobsForDownload = null;
            SynchronizationResult result;
            // Assigned inside the try before any read; the code after the finally runs only if the
            // try completes.
            bool isDownloadPackageProcessed;

            try
            {
                await SynchronizationRepository.SemaphoreSlim.WaitAsync();

                await _synchronizationRepository.StopApplicationLayerAsync();
                await StopAndWaitForBackgroundSynchronizationAsync();

                ApplicationSessionContext.Instance.DisposeBackgroundSynchronization();

                SyncInfo syncInfo = await _synchronizationRepository.CreateSyncInfoAsync(token, SyncMode.ManualNormal);
                // A download package left over from an earlier run is applied before new data is
                // uploaded.
                isDownloadPackageProcessed = await ProcessNotProcessedDonwloadPackagesAsync(syncInfo.ConnectionString, syncInfo.Key);
                int uploadBlobsResult = await UploadBlobsAsync(syncInfo.ConnectionString, syncInfo.Key, token.SessionId, _downloadUploadBlobsCancellationToken.Token);
                // If the blob upload fails or is cancelled, this code is the final result and the
                // engine is never started.
                result = new SynchronizationResult(new CoreSyncResult(uploadBlobsResult));


                if (result.CoreSyncResult.ReturnCode == SuccessCode && !_isCancelled)
                {
                    InitializeSyncEngineIfNecessary();

                    ApplicationSessionContext.Instance.SynchronizationEngine.CreateUploadPackage(syncInfo.ConnectionString, syncInfo.Key, syncInfo.SyncMode, true);
                    createdUploadPackage = true;
                    var synchronizeResult = await SynchronizeAsync(syncInfo);
                    result = new SynchronizationResult(new CoreSyncResult(synchronizeResult));

                    // Passing false processes the package into the live database as an incremental
                    // change rather than a rebuild.
                    await ProcessDownloadDataAsync(result, syncInfo, false);

                    if (result.CoreSyncResult.ReturnCode == SuccessCode)
                    {
                        BlobSynchronization blobSynchronization = CreateBlobSynchronization();
                        // Blob names are collected only after a successful sync and are downloaded
                        // once the semaphore is released.
                        blobsForDownload = blobSynchronization.GetBlobsForDownload(syncInfo.ConnectionString, syncInfo.Key);
                    }

                    // Stored for WasLastNormalSyncSuccessful; a skipped engine run is recorded as
                    // a failure in the else branch.
                    LastSyncStatus.SaveNormalSynchronizationStatus(result.CoreSyncResult.ReturnCode == SuccessCode);
                }
                else
                {
                    LastSyncStatus.SaveNormalSynchronizationStatus(false);
                }

                // Unlike FullSync, the second flag depends only on whether an upload package was
                // built.
                await _synchronizationRepository.StartApplicationLayerAsync(
                    result.CoreSyncResult.ReturnCode == SuccessCode || isDownloadPackageProcessed,
                    createdUploadPackage);
            }
            finally
            {
                SynchronizationRepository.SemaphoreSlim.Release();
            }

            await _synchronizationRepository.ClearCachesAfterDownloadDataProcessed(result.CoreSyncResult.ReturnCode == SuccessCode || isDownloadPackageProcessed);
            await _synchronizationRepository.SaveLastSyncLanguageToAppSettings(result.CoreSyncResult.ReturnCode == SuccessCode);

            var userRepostitory = new UserRepository();
            var hasAnySynchronizedUser = await userRepostitory.HasAnySynchronizedUser();
            // Set on every path, so a failed sync with no bound user also reports the user as
            // missing.
            result.SynchronizedUserMissing = !hasAnySynchronizedUser;

            // The background sync, the end log entry and the recommendation download are set up
            // only when a user is bound to the data.
            if (hasAnySynchronizedUser)
            {
                await ApplicationSessionContext.Instance.SetBackgroundSynchronizationAsync();
                await SetEndSyncOperationLogAsync(result);
                RecommendationsDownloadManager.Instance.DownloadDocumentsInternal(await userRepostitory.GetSynchronizedUser(), false);
            }

            await LogSyncResult(result, logger, SyncMode.ManualNormal);
            _synchronizationRepository.SaveLastSyncResult(result);
            // Blob and sales-folder downloads happen outside the semaphore, and a later sync
            // cancels them through the static token source.
            await DownloadBlobsAndDocumentsAsync(result, token, blobsForDownload);
            ContinueBackgroundSynchronization();
            
            return result;
        }

        /// <summary>
        /// Uploads blobs and local changes without processing a downloaded package, apart from one
        /// left over from an earlier run. It never downloads blobs or sales-folder documents.
        /// </summary>
        public async Task<SynchronizationResult> UploadOnlyAsync()
        {
            CancelPreviousCurrentlyRunningDownloadingBlobs();
            _synchronizationType = SynchronizationType.UploadOnly;

            if (_synchronizationRepository.IsSynchronizationRestricted())
            {
                throw new InvalidOperationException("Upload only sync on test site is not allowed.");
            }

            _isCancelled = false;
            var createdUploadPackage = false;
            Logger logger = ApplicationSessionContext.Instance.Logger;
            await logger.LogNoticeAsync("Upload only synchronization started");
            _downloadUploadBlobsCancellationToken = new CancellationTokenSource();
            // The start log entry is written after the token source is created but before it is
            // published statically.
            await SetStartSyncOperationLogAsync();
            _currentDownloadUploadBlobsCancellationToken = _downloadUploadBlobsCancellationToken;
            Token token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            SynchronizationResult result;

            try
            {
                await SynchronizationRepository.SemaphoreSlim.WaitAsync();

                await _synchronizationRepository.StopApplicationLayerAsync();

                await StopAndWaitForBackgroundSynchronizationAsync();

                ApplicationSessionContext.Instance.DisposeBackgroundSynchronization();

                SyncInfo syncInfo = await _synchronizationRepository.CreateSyncInfoAsync(token, SyncMode.ManualUploadOnly);
                // A leftover download package is still applied here; its flag only affects the
                // first argument to StartApplicationLayerAsync.
                var isDownloadPackageProcessed = await ProcessNotProcessedDonwloadPackagesAsync(syncInfo.ConnectionString, syncInfo.Key);
                int uploadBlobsResult = await UploadBlobsAsync(syncInfo.ConnectionString, syncInfo.Key, token.SessionId, _downloadUploadBlobsCancellationToken.Token);
                result = new SynchronizationResult(new CoreSyncResult(uploadBlobsResult));


                // A failed or cancelled blob upload skips building the upload package, so no data
                // is sent.
                if (result.CoreSyncResult.ReturnCode == SuccessCode && !_isCancelled)
                {
                    InitializeSyncEngineIfNecessary();
                    ApplicationSessionContext.Instance.SynchronizationEngine.CreateUploadPackage(syncInfo.ConnectionString, syncInfo.Key, syncInfo.SyncMode, true);
                    createdUploadPackage = true;
                    var synchronizeResult = await SynchronizeAsync(syncInfo);
                    result = new SynchronizationResult(new CoreSyncResult(synchronizeResult));

                    if (result.CoreSyncResult.ReturnCode == SuccessCode)
                    {
                        // The upload date is taken when the engine returns zero; no download date
                        // is recorded.
                        LastSyncDate.SaveUpload(CurrentDateTime.Instance.Get());
                    }
                }

                await _synchronizationRepository.StartApplicationLayerAsync(
                    result.CoreSyncResult.ReturnCode == SuccessCode || isDownloadPackageProcessed,
                    createdUploadPackage);
            }
            finally
            {
                SynchronizationRepository.SemaphoreSlim.Release();
            }

            // No cache clearing runs here, because no new download package is processed in this
            // mode apart from the leftover one.
            await _synchronizationRepository.SaveLastSyncLanguageToAppSettings(result.CoreSyncResult.ReturnCode == SuccessCode);

            var userRepostitory = new UserRepository();
            var hasAnySynchronizedUser = await userRepostitory.HasAnySynchronizedUser();
            result.SynchronizedUserMissing = !hasAnySynchronizedUser;

            if (hasAnySynchronizedUser)
            {
                await ApplicationSessionContext.Instance.SetBackgroundSynchronizationAsync();
                await SetEndSyncOperationLogAsync(result);
                RecommendationsDownloadManager.Instance.DownloadDocumentsInternal(await userRepostitory.GetSynchronizedUser(), false);
            }

            await LogSyncResult(result, logger, SyncMode.ManualUploadOnly);
            _synchronizationRepository.SaveLastSyncResult(result);
            // No blob or document download follows, so result.DownloadBlobsResult is left unset.
            ContinueBackgroundSynchronization();
            
            return result;
        }

        /// <summary>
        /// Can be called from another thread while a sync runs. The flag stops the steps not yet
        /// started, the engine Cancel stops a running engine, and the token stops blob transfers.
        /// </summary>
        public void CancelCurrentlyRunningSync()
        {
            _isCancelled = true;

            // The engine is cancelled only after this instance has initialized it; before that no
            // engine run of this instance can be in progress.
            if (_isInitialized)
            {
                ApplicationSessionContext.Instance.SynchronizationEngine.Cancel();
            }

            // The null check covers a cancel before the first sync has created a token source.
            _downloadUploadBlobsCancellationToken?.Cancel();
        }

        private async Task DownloadBlobsAndDocumentsAsync(SynchronizationResult result, Token token, HashSet<string> blobsForDownload)
        {
            // Sales-folder documents and blobs download concurrently, and both must finish before
            // the caller's sync task completes.
            await Task.WhenAll(
                DownloadSalesFolderDocumentIfNeededAsync(result),
                DownloadBlobsAsync(token.SessionId, result, blobsForDownload, _downloadUploadBlobsCancellationToken.Token));
        }

        /// <summary>
        /// Cancels the token of whichever instance started the last sync, without touching this
        /// instance's _isCancelled flag.
        /// </summary>
        private void CancelPreviousCurrentlyRunningDownloadingBlobs()
        {
            _currentDownloadUploadBlobsCancellationToken?.Cancel();
        }

        #region Dispose
        /// <summary>
        /// Detaches the handlers that InitializeSyncEngineIfNecessary attached, so the shared
        /// engine no longer keeps this instance alive or raises its events.
        /// </summary>
        public void Dispose()
        {
            if (_isInitialized)
            {
                Ixritec.Sync.Client.Core.ISynchronization synchronizationEngine = ApplicationSessionContext.Instance.SynchronizationEngine;

                synchronizationEngine.SynchronizationBeginning -= HandleSynchronizationBeginning;
                synchronizationEngine.SynchronizationBeginned -= HandleSynchronizationBeginned;
                synchronizationEngine.Uploading -= HandleSynchronizationUploading;
                synchronizationEngine.Uploaded -= HandleSynchronizationUploaded;
                synchronizationEngine.Downloading -= HandleSynchronizationDownloading;
                synchronizationEngine.Downloaded -= HandleSynchronizationDownloaded;
                synchronizationEngine.AddedToWaitQueue -= HandleSychronizationAddedToWaitQueue;
                synchronizationEngine.UpgradeScriptDownloading -= HandleSynchronizationUpgradeScriptDownloading;
                synchronizationEngine.UpgradeScriptDownloaded -= HandleSynchronizationUpgradeScriptDownloaded;
                synchronizationEngine.DatabaseUpgrading -= HandleSynchronizationDatabaseUpgrading;
                synchronizationEngine.DatabaseUpgraded -= HandleSynchronizationDatabaseUpgraded;
            }
        }
        #endregion

        #region LastSyncWarningHandling
        /// <summary>
        /// Returns true if any of three stored flags is false: the background download data status,
        /// the last blob download status and the last blob upload status.
        /// </summary>
        public static bool WasLastSyncWithWarning()
        {
            var isDownloadedDataProcessed = LastSyncStatus.GetBackgroundSynchronizationDataStatus();
            var backgroundDownloadBlobsStatus = LastSyncStatus.GetLastSynchronizationDownloadBlobStatus();
            var uploadBlobsStatus = LastSyncStatus.GetLastSynchronizationUploadBlobStatus();
            return !(isDownloadedDataProcessed && backgroundDownloadBlobsStatus && uploadBlobsStatus);
        }

        /// <summary>
        /// Reads the flag that NormalSync saves, true only when its last engine run returned zero.
        /// </summary>
        public static bool WasLastNormalSyncSuccessful()
        {
            return LastSyncStatus.GetLastNormalSynchronizationStatus();
        }
        #endregion

        /// <summary>
        /// Runs the load through CustomTaskScheduler and copies the answer ids into a set.
        /// Duplicate ids collapse into one entry, and the set is empty when the user has no
        /// answers.
        /// </summary>
        private async Task<HashSet<int>> GetAnswerIdsAsync(User user)
        {
            HashSet<int> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                HistoricalMonitoringAnswerCollection monitoringAnswers = user.BlUser.MonitoringAnswers;

                result = new HashSet<int>(monitoringAnswers.LoadItems());
            });

            return result;
        }

        /// <summary>
        /// Subscribes once per instance, and _isInitialized prevents duplicate subscriptions that
        /// would raise each event twice. Dispose removes the same set of handlers.
        /// </summary>
        private void InitializeSyncEngineIfNecessary()
        {
            if (!_isInitialized)
            {
                Ixritec.Sync.Client.Core.ISynchronization synchronizationEngine = ApplicationSessionContext.Instance.SynchronizationEngine;

                synchronizationEngine.SynchronizationBeginning += HandleSynchronizationBeginning;
                synchronizationEngine.SynchronizationBeginned += HandleSynchronizationBeginned;
                synchronizationEngine.Uploading += HandleSynchronizationUploading;
                synchronizationEngine.Uploaded += HandleSynchronizationUploaded;
                synchronizationEngine.Downloading += HandleSynchronizationDownloading;
                synchronizationEngine.Downloaded += HandleSynchronizationDownloaded;
                synchronizationEngine.AddedToWaitQueue += HandleSychronizationAddedToWaitQueue;
                synchronizationEngine.UpgradeScriptDownloading += HandleSynchronizationUpgradeScriptDownloading;
                synchronizationEngine.UpgradeScriptDownloaded += HandleSynchronizationUpgradeScriptDownloaded;
                synchronizationEngine.DatabaseUpgrading += HandleSynchronizationDatabaseUpgrading;
                synchronizationEngine.DatabaseUpgraded += HandleSynchronizationDatabaseUpgraded;

                _isInitialized = true;
            }
        }

        /// <summary>
        /// Builds an empty database in the temporary folder for the full sync to fill.
        /// </summary>
        private async Task PrepareTempDatabaseForFullSync()
        {
            IBusinessLayerStateAlWrapper businessLayerState = ApplicationSessionContext.Instance.BusinessLayerStateAlWrapper;
            // Any earlier temporary file is removed first so the schema is created from scratch.
            await DeleteTempDatabase();
            var tempDbConnectionString = _synchronizationRepository.CreateTempDbConnectionString();
            var scriptGetter = new ScriptGetter();
            string createSyncTableScript = await scriptGetter.GetCreateSyncTableScriptAsync();
            // The script and the database key are fetched asynchronously before the blocking
            // database work moves to the thread pool.
            string key = await ApplicationSessionContext.Instance.DbKeyProvider.GetActualKeyAsync();

            await Task.Run(() =>
            {
                using (var database = new Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers.Database(_sqliteConnectionFactory.Create(tempDbConnectionString), key))
                {
                    // The business schema and the sync table are created inside one transaction on
                    // the same connection.
                    database.ExecuteWithinTransaction(() =>
                    {
                        businessLayerState.CreateDatabase(database);
                        database.ExecuteAsScript(createSyncTableScript);
                    });
                }
            });
        }

        /// <summary>
        /// Overwrites the live database file with the temporary one by streaming its bytes. It does
        /// nothing if no temporary file exists.
        /// </summary>
        private async Task CopyDatabaseFromTemp()
        {
            var source = await ApplicationSessionContext.Instance.TempFolder.TryGetFileAsync(ApplicationSessionContext.Instance.DatabaseName);

            if (source != null)
            {
                var destination = await ApplicationSessionContext.Instance.DatabaseFolder.CreateFileAsync(ApplicationSessionContext.Instance.DatabaseName, true);

                using (Stream sourceStream = await source.OpenStreamForReadAsync())
                {
                    using (Stream destinationStream = await destination.OpenStreamForWriteAsync())
                    {
                        await sourceStream.CopyToAsync(destinationStream);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the temporary database file if present; a missing file is not an error.
        /// </summary>
        private async Task DeleteTempDatabase()
        {
            var file = await ApplicationSessionContext.Instance.TempFolder.TryGetFileAsync(ApplicationSessionContext.Instance.DatabaseName);

            if (file != null)
            {
                await file.DeleteAsync();
            }
        }

        #region EventHandling
        /// <summary>
        /// Each handler copies the event delegate to a local, so a subscriber removed after the
        /// null check cannot cause a null call. The argument is posted to the UI context, and
        /// _synchronizationType is read when the posted action runs, not when the engine raised the
        /// event.
        /// </summary>
        private void HandleSynchronizationBeginned(object sender, EventArgs e)
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = SynchronizationBeginned;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }

        private void HandleSynchronizationBeginning(object sender, EventArgs e)
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = SynchronizationBeginning;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }

        private void HandleSynchronizationUploading(object sender, EventArgs e)
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = Uploading;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }

        private void HandleSynchronizationUploaded(object sender, EventArgs e)
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = Uploaded;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }

        /// <summary>
        /// Called directly by UploadBlobsAsync, not by the engine, before the upload starts.
        /// </summary>
        private void HandleSynchronizationUploadingBlobs(object sender, EventArgs e)
        {
            EventHandler handler = UploadingBlobs;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Raised only after a blob upload completes without throwing.
        /// </summary>
        private void HandleSynchronizationUploadedBlobs(object sender, EventArgs e)
        {
            EventHandler handler = UploadedBlobs;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        private void HandleSynchronizationDownloading(object sender, EventArgs e)
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = Downloading;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }

        private void HandleSynchronizationDownloaded(object sender, EventArgs e)
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = Downloaded;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }

        /// <summary>
        /// Called directly by DownloadBlobsAsync just before the blob download begins.
        /// </summary>
        private void HandleSynchronizationDownloadingBlobs(object sender, EventArgs e)
        {
            EventHandler handler = DownloadingBlobs;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Raised only after a blob download completes without throwing.
        /// </summary>
        private void HandleSynchronizationDownloadedBlobs(object sender, EventArgs e)
        {
            EventHandler handler = DownloadedBlobs;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        private void HandleSychronizationAddedToWaitQueue(object sender, EventArgs e)
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = AddedToWaitQueue;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }

        private void HandleSynchronizationUpgradeScriptDownloading(object sender, EventArgs e)
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = UpgradeScriptDownloading;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }

        private void HandleSynchronizationUpgradeScriptDownloaded(object sender, EventArgs e)
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = UpgradeScriptDownloaded;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }

        private void HandleSynchronizationDatabaseUpgrading(object sender, EventArgs e)
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = DatabaseUpgrading;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }

        private void HandleSynchronizationDatabaseUpgraded(object sender, EventArgs e)
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = DatabaseUpgraded;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }

        /// <summary>
        /// Passed as the callback to StopAndWaitForFinish, so the UI learns that the run is waiting
        /// for background sync.
        /// </summary>
        private void OnWaitForBackground()
        {
            EventHandler<SynchronizationStateChangedEventHandler> handler = WaitForBackground;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationStateChangedEventHandler(_synchronizationType)));
            }
        }
        #endregion

        #region SyncRelatedFunctions
        /// <summary>
        /// Runs the blocking engine Start on the thread pool. When _isCancelled is already set, the
        /// engine is not started and the result keeps return code 5000.
        /// </summary>
        private async Task<Ixritec.Sync.Client.Core.SyncResult> SynchronizeAsync(SyncInfo syncInfo)
        {
            var result = new Ixritec.Sync.Client.Core.SyncResult(5000, null);

            if (!_isCancelled)
            {
                await Task.Run(() =>
                {
                    result = ApplicationSessionContext.Instance.SynchronizationEngine.Start(syncInfo, false, true);
                });
            }

            return result;
        }

        /// <summary>
        /// Downloads the listed blobs into the images and documents folder and stores the outcome
        /// on syncResult. When blobsForDownload is null, DownloadBlobsResult is left untouched.
        /// </summary>
        private async Task DownloadBlobsAsync(Guid sessionId, SynchronizationResult syncResult, HashSet<string> blobsForDownload, CancellationToken cancellationToken)
        {
            if (blobsForDownload != null)
            {
                DownloadBlobsResult blobResult = new DownloadBlobsResult(null, DownloadBlobsCanceled);

                // A cancel before the download starts keeps the DownloadBlobsCanceled result, and
                // no download status is stored.
                if (!_isCancelled)
                {
                    IFolder blobFolder = ApplicationSessionContext.Instance.ImagesAndDocumentsFolder;
                    BlobSynchronization blobSynchronization = CreateBlobSynchronization();
                    // Handlers are attached per call and removed in the finally, so a fresh helper
                    // never keeps this instance subscribed.
                    blobSynchronization.BlobDownloaded += HandleBlobSynchronizationOnBlobDownloaded;

                    try
                    {
                        bool isDebug = ApplicationSessionContext.Instance.DebugMode;
                        HandleSynchronizationDownloadingBlobs(this, EventArgs.Empty);

                        await blobSynchronization.DownloadBlobsAsync(
                            blobFolder,
                            sessionId,
                            blobsForDownload,
                            ApplicationSessionContext.Instance.ServerBasePath,
                            CreateBlobsSynchronizationNetworkParams(),
                            cancellationToken,
                            isDebug);

                        HandleSynchronizationDownloadedBlobs(this, EventArgs.Empty);
                        blobResult = new DownloadBlobsResult(null, SuccessCode);
                        LastSyncStatus.SaveLastSynchronizationDownloadBlobStatus(true);
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancellation does not change the stored download status, so the previous
                        // value remains.
                        blobResult = new DownloadBlobsResult(null, DownloadBlobsCanceled);
                    }
                    catch (DownloadingBlobException downloadingException)
                    {
                        // Partial failure keeps return code zero but carries the failed blob list
                        // and marks the download status false, which WasLastSyncWithWarning then
                        // reports.
                        blobResult = new DownloadBlobsResult(downloadingException.FailedBlobs, SuccessCode);
                        LastSyncStatus.SaveLastSynchronizationDownloadBlobStatus(false);
                    }
                    catch (Exception)
                    {
                        blobResult = new DownloadBlobsResult(null, DownloadingBlobsFailure);
                        LastSyncStatus.SaveLastSynchronizationDownloadBlobStatus(false);
                    }
                    finally
                    {
                        blobSynchronization.BlobDownloaded -= HandleBlobSynchronizationOnBlobDownloaded;
                    }
                }

                syncResult.DownloadBlobsResult = blobResult;
            }
        }

        /// <summary>
        /// Uploads blobs referenced by the given database and returns zero on success, 5001 when
        /// cancelled and 21 on any other exception. The entry points use this code to decide
        /// whether the engine runs.
        /// </summary>
        private async Task<int> UploadBlobsAsync(string connectionString, string key, Guid sessionId, CancellationToken cancellationToken)
        {
            var result = UploadBlobsCanceled;

            if (!_isCancelled)
            {
                IFolder blobFolder = ApplicationSessionContext.Instance.ImagesAndDocumentsFolder;
                BlobSynchronization blobSynchronization = CreateBlobSynchronization();

                try
                {
                    HandleSynchronizationUploadingBlobs(this, EventArgs.Empty);

                    await blobSynchronization.UploadBlobsAsync(
                        blobFolder,
                        sessionId,
                        connectionString,
                        key,
                        ApplicationSessionContext.Instance.ServerBasePath,
                        CreateBlobsSynchronizationNetworkParams(),
                        cancellationToken, 
                        true);

                    HandleSynchronizationUploadedBlobs(this, EventArgs.Empty);
                    result = SuccessCode;
                    LastSyncStatus.SaveLastSynchronizationUploadBlobStatus(true);
                }
                catch (TaskCanceledException)
                {
                    result = UploadBlobsCanceled;
                }
                catch (Exception e)
                {
                    // The failure is stored for WasLastSyncWithWarning and logged before the error
                    // code is returned.
                    LastSyncStatus.SaveLastSynchronizationUploadBlobStatus(false);
                    await ApplicationSessionContext.Instance.Logger.LogNoticeAsync("Upload images and documents failed: {0}", e.ToString());
                    result = UploadingBlobsFailure;
                }
            }

            return result;
        }

        private NetworkCommunicationParams CreateBlobsSynchronizationNetworkParams()
        {
            // Both values are set explicitly to null, so the blob transfers run without a client
            // certificate or server credential.
            return new NetworkCommunicationParams { Certificate = null, ServerCredential = null };
        }

        /// <summary>
        /// Builds a new helper from session-context services on every call, so separate calls never
        /// share a helper instance.
        /// </summary>
        private static BlobSynchronization CreateBlobSynchronization()
        {
            IDbConnectionFactory connectionFactory = ApplicationSessionContext.Instance.ConnectionFactory;
            INetworkClientFactory networkFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
            IBlobStorageUrlProvider urlProvider = new BlobStorageUrlProvider(networkFactory);
            IBlobStorageService blobStorageService = new BlobStorageService(networkFactory);
            IFolder basePath = ApplicationSessionContext.Instance.WorkingFolder;

            var blobSynchronization = new BlobSynchronization(
                connectionFactory,
                urlProvider,
                blobStorageService,
                basePath,
                null);

            return blobSynchronization;
        }

        /// <summary>
        /// When no background synchronization exists, nothing waits and the run proceeds at once.
        /// </summary>
        private async Task StopAndWaitForBackgroundSynchronizationAsync()
        {
            if (ApplicationSessionContext.Instance.BackgroundSynchronization != null)
            {
                await ApplicationSessionContext.Instance.BackgroundSynchronization.StopAndWaitForFinish(OnWaitForBackground);
            }
        }

        /// <summary>
        /// Resumes the background synchronization after a run; the null check skips this when none
        /// exists.
        /// </summary>
        private void ContinueBackgroundSynchronization()
        {
            ApplicationSessionContext.Instance.BackgroundSynchronization?.Continue();
        }

        /// <summary>
        /// Lets the background synchronization upload its pending blobs with the run's token before
        /// a full sync; nothing happens without one.
        /// </summary>
        private async Task UploadBlobsForUploadedDataAsync(CancellationToken cancellationToken)
        {
            var backgroundSync = ApplicationSessionContext.Instance.BackgroundSynchronization;

            if (backgroundSync != null)
            {
                await backgroundSync.UploadBlobsBeforeFullSync(cancellationToken);
            }
        }

        /// <summary>
        /// Applies a download package left unprocessed by an earlier run, on the thread pool, and
        /// returns true only if one existed.
        /// </summary>
        private async Task<bool> ProcessNotProcessedDonwloadPackagesAsync(string connectionString, string key)
        {
            bool result = false;

            await Task.Run(() =>
            {
                if (ApplicationSessionContext.Instance.SynchronizationEngine.ExistsNotProcessedDownloadPackage())
                {
                    ApplicationSessionContext.Instance.SynchronizationEngine.ProcessDownloadPackage(connectionString, key, true, false);
                    result = true;
                }
            });

            return result;
        }

        /// <summary>
        /// Processes the engine's download package only after a successful run, then marks the data
        /// status true and stores the download and upload dates from separate clock reads.
        /// </summary>
        private async Task ProcessDownloadDataAsync(SynchronizationResult result, SyncInfo syncInfo, bool isFullSync)
        {
            if (result.CoreSyncResult.ReturnCode == SuccessCode)
            {
                await Task.Run(() =>
                {
                    ApplicationSessionContext.Instance.SynchronizationEngine.ProcessDownloadPackage(syncInfo.ConnectionString, syncInfo.Key, true, isFullSync);
                });

                LastSyncStatus.SaveBackgroundLastLastSynchronizationDataStatus(true);
                LastSyncDate.SaveDownload(CurrentDateTime.Instance.Get());
                LastSyncDate.SaveUpload(CurrentDateTime.Instance.Get());
            }
        }

        /// <summary>
        /// Logs a readable message for any non-empty return details, then a summary line with the
        /// mode, return code and details.
        /// </summary>
        private async Task LogSyncResult(SynchronizationResult result, Logger logger, SyncMode syncMode)
        {
            if (result.CoreSyncResult.ReturnCodeDetails != ReturnCodeDetails.EmptyDetails)
            {
                await logger.LogNoticeAsync(_synchronizationRepository.ConvertReturnCodeDetailsToMessage(
                    result.CoreSyncResult.ReturnCodeDetails));
            }

            await logger.LogNoticeAsync(
                "{0} synchronization finished ReturnCode: {1} ReturnCodeDetails: {2}",
                syncMode.ToString(),
                result.CoreSyncResult.ReturnCode, result.CoreSyncResult.ReturnCodeDetails);
        }

        /// <summary>
        /// The entry is written through CustomTaskScheduler and stored so the end entry can
        /// reference it.
        /// </summary>
        private async Task SetStartSyncOperationLogAsync()
        {
            await CustomTaskScheduler.Schedule(() => _startSyncOperationLog = _operationLog.Log(OperationCode.SyncStarted));
        }

        /// <summary>
        /// Logs success when the return code is zero and an error otherwise, linking the start
        /// entry. It then clears the start entry so a later end entry cannot link to the same one.
        /// </summary>
        private async Task SetEndSyncOperationLogAsync(SynchronizationResult result)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                OperationCode operationCode = result.CoreSyncResult.ReturnCode == SuccessCode ? OperationCode.SyncFinishedSuccessfully : OperationCode.SyncFinishedWithError;
                _operationLog.Log(operationCode, referencedOperationLog: _startSyncOperationLog);
                _startSyncOperationLog = null;
            });
        }

        private void HandleBlobSynchronizationOnBlobDownloaded(object sender, BlobDownloadedEventHandler e)
        {
            EventHandler<SynchronizationBlobDownloadedEventHandler> handler = BlobDownloaded;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationBlobDownloadedEventHandler(e)));
            }
        }

        /// <summary>
        /// Allows the full sync when no forced upload ran (null result), when the upload succeeded,
        /// or when its details are ErrorDetails4004 or ErrorDetails4007; any other failed result
        /// blocks it.
        /// </summary>
        private bool CanExecuteFullSync(SynchronizationResult synchronizationResult)
        {
            return synchronizationResult == null
                ||  synchronizationResult.CoreSyncResult.ReturnCode == SuccessCode
                || synchronizationResult.CoreSyncResult.ReturnCodeDetails == ReturnCodeDetails.ErrorDetails4004
                || synchronizationResult.CoreSyncResult.ReturnCodeDetails == ReturnCodeDetails.ErrorDetails4007;
        }

        /// <summary>
        /// Waits for the sales-folder download only when the repository's callback has created a
        /// completion source, then reports a final count. For example, with 5 documents the reports
        /// run 0/5, then 1/5 to 5/5 as each finishes, and finally 5/5 again.
        /// </summary>
        private async Task DownloadSalesFolderDocumentIfNeededAsync(SynchronizationResult syncResult)
        {
            if (!_isCancelled && syncResult.CoreSyncResult.ReturnCode == SuccessCode)
            {
                // State is reset before the repository call, so leftovers from an earlier run are
                // not mistaken for a new download.
                _salesFolderDownloadTaskCompletionSource = null;
                _salesFolderDocumentCount = 0;
                _downloadedSalesFolderDocumentCount = 0;

                await _synchronizationRepository.DownloadSalesFolderDocumentIfNeededAsync(
                    true,
                    ExecuteBeforeStartDownloadSalesFolderDocuments);

                // Remains null when the repository did not invoke the callback, meaning there was
                // nothing to download.
                Task downloadCompletionTask = _salesFolderDownloadTaskCompletionSource?.Task;

                if (downloadCompletionTask != null)
                {
                    await downloadCompletionTask;
                    _salesFolderDownloadTaskCompletionSource = null;

                    // The manager is a singleton, so the handlers are detached after completion to
                    // avoid counting another run's downloads.
                    SalesFolderDownloadManager.Instance.DownloadStatusChanged -= HandleSalesFolderDownloadManagerOnDownloadStatusChanged;
                    SalesFolderDownloadManager.Instance.DownloadFinished -= HandleSalesFolderDownloadManagerOnDownloadFinished;

                    // Passes the total for both values, so the last report shows completion even
                    // if fewer finish events were counted.
                    OnSalesFolderDownloaded(_salesFolderDocumentCount, _salesFolderDocumentCount);
                }
            }
        }

        /// <summary>
        /// Callback from the repository before the download starts. It creates the completion
        /// source, subscribes to the manager and reports zero of documentCount.
        /// </summary>
        private void ExecuteBeforeStartDownloadSalesFolderDocuments(int documentCount)
        {
            _salesFolderDownloadTaskCompletionSource = new TaskCompletionSource<bool>();

            SalesFolderDownloadManager.Instance.DownloadStatusChanged += HandleSalesFolderDownloadManagerOnDownloadStatusChanged;
            SalesFolderDownloadManager.Instance.DownloadFinished += HandleSalesFolderDownloadManagerOnDownloadFinished;

            _salesFolderDocumentCount = documentCount;
            OnSalesFolderDownloaded(0, documentCount);
        }

        private void HandleSalesFolderDownloadManagerOnDownloadStatusChanged(object sender, EventArgs e)
        {
            // NotDownloaded and AllDone both end the wait; TrySetResult keeps a repeated status
            // change from throwing.
            if (SalesFolderDownloadManager.Instance.DownloadStatus == SalesFolderDownloadStatus.NotDownloaded || SalesFolderDownloadManager.Instance.DownloadStatus == SalesFolderDownloadStatus.AllDone)
            {
                _salesFolderDownloadTaskCompletionSource?.TrySetResult(true);
            }
        }

        /// <summary>
        /// Each finished document raises the count by one and reports progress against the
        /// announced total.
        /// </summary>
        private void HandleSalesFolderDownloadManagerOnDownloadFinished(object sender, DownloadFinishedEventArgs e)
        {
            _downloadedSalesFolderDocumentCount++;
            OnSalesFolderDownloaded(_downloadedSalesFolderDocumentCount, _salesFolderDocumentCount);
        }

        protected virtual void OnSalesFolderDownloaded(int downloaded, int total)
        {
            EventHandler<SynchronizationSalesFolderDownloadedEventArgs> handler = SalesFolderDownloaded;

            if (handler != null)
            {
                // Clamps the downloaded count to the total, so 7 finishes against a total of 5 are
                // reported as 5 of 5.
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new SynchronizationSalesFolderDownloadedEventArgs(downloaded > total ? total : downloaded, total)));
            }
        }
        #endregion
    }
}
