/*
 * Runs data and blob synchronization in the background. A change in network status, an explicit
 * SynchronizeAsync call or a pending download package starts the work. Data sync runs
 * ExecuteSynchronization as one background task, kept in _backgroundSyncTask under _syncLock and
 * cleared by RunBackgroundSyncTask when it ends. Download packages are processed and upload
 * packages are created while the application layer is stopped and
 * SynchronizationRepository.SemaphoreSlim is held; blob download resumes afterwards. Blob work
 * goes through BlobBackgroundSynchronization, gated by whether mobile data is allowed. The
 * _isStopped flag is set by StopAsync and Dispose and cleared by Continue, and new work is checked
 * against it before it starts.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Security;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.Sync.Client.Core;
using Ixritec.Sync.Client.Core.Uploading;

namespace Ixritec.ApplicationLayer.Core.Sync
{
    /// <summary>
    /// The constructor subscribes to network and blob events, so Dispose must be called to detach
    /// them and release the connectivity and blob objects.
    /// </summary>
    public class BackgroundSynchronization
    {
        /// <summary>
        /// When one of these flags is false, that kind of work only runs on a connection whose
        /// profile is not mobile data; see IsNetworkAvailableForData and
        /// IsNetworkAvailableForBlobs.
        /// </summary>
        private readonly bool _allowMobileConnectionForData;
        private readonly bool _allowMobileConnectionForBlobs;
        /// <summary>
        /// Guards every read and write of _backgroundSyncTask, so the check and the start of a
        /// background task happen as one step.
        /// </summary>
        private readonly object _syncLock = new object();

        private readonly INetworkConnectivity _networkConnectivity;

        private readonly Ixritec.Sync.Client.Core.ISynchronization _synchronizationEngine;

        private readonly BlobBackgroundSynchronization _blobBackgroundSynchronization;

        private readonly SynchronizationRepository _synchronizationRepository;

        /// <summary>
        /// Set before the engine is cancelled and cleared by Continue; every path that starts blob
        /// or data work checks it first. It is read and written without a lock.
        /// </summary>
        private bool _isStopped;
        /// <summary>
        /// Non-null while a background ExecuteSynchronization runs; the code starts a new one only
        /// when this is null under _syncLock, so at most one runs at a time.
        /// </summary>
        private Task _backgroundSyncTask;

        private Logger _logger;

        /// <summary>
        /// Count of one, so ExecuteSyncAsync calls raised by overlapping network events run one
        /// after another.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim;

        /// <summary>
        /// Network state recorded at the end of the last ExecuteSyncAsync. Both start as null, so
        /// the first call always differs from the current bool values and counts as a change.
        /// </summary>
        private bool? _networkAvailability;
        private bool? _networkIsMobileDataConnectionProfile;

        /// <summary>
        /// Set and cleared by the engine's Uploading and Uploaded events and read by
        /// IsUploadDataRunning.
        /// </summary>
        private bool _isUploadDataRunning = false;

        internal BackgroundSynchronization(bool allowMobileConnectionForData, bool allowMobileConnectionForBlobs)
        {
            _allowMobileConnectionForData = allowMobileConnectionForData;
            _allowMobileConnectionForBlobs = allowMobileConnectionForBlobs;

            // Each instance has its own connectivity object; its status event drives
            // ExecuteSyncAsync.
            _networkConnectivity = ApplicationSessionContext.Instance.NetworkConnectivityFactory.Create();
            _networkConnectivity.NetworkStatusChanged += NetworkConnectivityHandleOnNetworkStatusChanged;

            _synchronizationEngine = ApplicationSessionContext.Instance.SynchronizationEngine;

            _logger = ApplicationSessionContext.Instance.Logger;

            // Must run after _networkConnectivity is assigned, because CreateBlobSynchronization
            // passes that field to the blob synchronizer.
            _blobBackgroundSynchronization = CreateBlobSynchronization();
            _blobBackgroundSynchronization.DownloadBlobsFailed += BlobBackgroundSynchronizationOnDownloadBlobsFailed;
            _blobBackgroundSynchronization.DownloadBlobsSuccessful += BlobBackgroundSynchronizationOnDownloadBlobsSuccessful;
            _blobBackgroundSynchronization.UploadBlobsFailed += BlobBackgroundSynchronizationOnUploadBlobsFailed;
            _blobBackgroundSynchronization.UploadBlobsSuccessful += BlobBackgroundSynchronizationOnUploadBlobsSuccessful;

            _semaphoreSlim = new SemaphoreSlim(1);

            _synchronizationRepository = new SynchronizationRepository();
        }

        /// <summary>
        /// Runs the engine query on the thread pool and returns the value captured by the lambda.
        /// </summary>
        public async Task<bool> ExistsNotProcessedDownloadPackageAsync()
        {
            bool result = false;
            await Task.Run(() =>
            {
                result = ApplicationSessionContext.Instance.SynchronizationEngine.ExistsNotProcessedDownloadPackage();
            });
            return result;
        }

        /// <summary>
        /// Processes a pending download package without creating an upload package, because a null
        /// action is passed. The finally pairs the started and finished events even when processing
        /// throws. The result is MissingUser when no current user exists afterwards, and in that
        /// case the missing-user event is raised before the finished event.
        /// </summary>
        public async Task<BackgroundSyncResult> ProccessNotProcessedDownloadPackageAsync()
        {
            ApplicationSessionContext.Instance.OnBackgroundSyncProcessingDataStarted();

            BackgroundSyncResult backgroundSyncResult;

            try
            {
                await ProcessNotProcessedDownloadPackageAsync(null);
                backgroundSyncResult = ApplicationSessionContext.Instance.ExistCurrentUser ? BackgroundSyncResult.Ok : BackgroundSyncResult.MissingUser;

                if (backgroundSyncResult == BackgroundSyncResult.MissingUser)
                {
                    ApplicationSessionContext.Instance.OnBackgroundSyncMissingUser();
                }
            }
            finally
            {
                ApplicationSessionContext.Instance.OnBackgroundSyncProcessingDataFinished();
            }

            return backgroundSyncResult;
        }

        internal bool IsUploadDataRunning()
        {
            return _isUploadDataRunning;
        }

        /// <summary>
        /// Order: cancel the engine, process any download package and create the upload package in
        /// the same step, or create it alone if no package existed, then Continue. If the result is
        /// Ok and the data network is allowed, it starts the blob upload and a background data
        /// sync. The missing-user event here is raised after the finished event.
        /// </summary>
        internal async Task<BackgroundSyncResult> SynchronizeAsync(Ixritec.Sync.Contract.SyncMode syncMode)
        {
            ApplicationSessionContext.Instance.OnBackgroundSyncProcessingDataStarted();

            BackgroundSyncResult backgroundSyncResult;

            try
            {
                // The engine Cancel completes before the download package is processed below.
                await StopAsync();
                // Returns true only when a download package existed and was processed; the lambda
                // then creates the upload package with the same connection string and key.
                var processDownloadPackage = await ProcessNotProcessedDownloadPackageAsync(
                    (connectionString, key) =>
                    {
                        _synchronizationEngine.CreateUploadPackage(connectionString, key, syncMode, true);
                    });
                if (processDownloadPackage == false)
                {
                    await CreateUploadPackage(syncMode);
                }
                // Clears _isStopped, which StopAsync set above, so the check below can pass unless
                // another stop happens in between.
                Continue();
                backgroundSyncResult = ApplicationSessionContext.Instance.ExistCurrentUser ? BackgroundSyncResult.Ok : BackgroundSyncResult.MissingUser;
            }
            finally
            {
                ApplicationSessionContext.Instance.OnBackgroundSyncProcessingDataFinished();
            }

            if (backgroundSyncResult == BackgroundSyncResult.MissingUser)
            {
                ApplicationSessionContext.Instance.OnBackgroundSyncMissingUser();
            }

            // Both the blob upload and the background task are gated on the data network rule
            // here, not the blob rule.
            if (IsNetworkAvailableForData() && !_isStopped && backgroundSyncResult == BackgroundSyncResult.Ok)
            {
                var networkCommunicationParams = CreateBlobsSynchronizationNetworkParams();
                var baseUrl = ApplicationSessionContext.Instance.ServerBasePath;

                var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                _blobBackgroundSynchronization.UploadBlobs(token.SessionId, baseUrl, networkCommunicationParams, _allowMobileConnectionForBlobs);

                // If the repository reports synchronization as restricted, the
                // InvalidOperationException leaves SynchronizeAsync after the data step has
                // already finished and the blob upload has started.
                lock (_syncLock)
                {
                    if (_backgroundSyncTask == null)
                    {
                        if (_synchronizationRepository.IsSynchronizationRestricted())
                        {
                            throw new InvalidOperationException("Background sync on test site is not allowed.");
                        }

                        _backgroundSyncTask = Task.Run(() => ExecuteSynchronization(syncMode, true));
                        // Called inside the lock right after the assignment. Being async void, it
                        // returns at its first await and clears the slot later, when the task
                        // ends.
                        RunBackgroundSyncTask(_backgroundSyncTask);
                    }
                }
            }

            return backgroundSyncResult;
        }

        /// <summary>
        /// Resumes blob transfers and clears the stop flag; it does not restart the data engine.
        /// </summary>
        internal void Continue()
        {
            _isStopped = false;
            _blobBackgroundSynchronization.ContinueUpload();
            _blobBackgroundSynchronization.ContinueDownload();
        }

        /// <summary>
        /// Stops blob download and upload, cancels the engine, waits for both blob transfers,
        /// clears the download folder, then waits for any running background task. executeIfWait is
        /// wrapped so it runs at most once across all these waits.
        /// </summary>
        internal async Task StopAndWaitForFinish(Action executeIfWait)
        {
            var isExecuted = false;
            Action executeIfWaitRaiseOnce = () =>
            {
                if (executeIfWait != null && !isExecuted)
                {
                    executeIfWait();
                    isExecuted = true;
                }
            };

            _blobBackgroundSynchronization.StopDownload();
            _blobBackgroundSynchronization.StopUpload();
            await StopAsync();
            await _blobBackgroundSynchronization.WaitForUploadAsync(executeIfWaitRaiseOnce);
            await _blobBackgroundSynchronization.WaitForDownloadAsync(executeIfWaitRaiseOnce);
            await _blobBackgroundSynchronization.ClearBlobsFolderForDownloadAsync();

            // The task is copied under the lock and awaited outside it. C# forbids await inside
            // lock, and RunBackgroundSyncTask needs the lock to clear the slot.
            Task runningBackgroundSyncTask;
            lock (_syncLock)
            {
                runningBackgroundSyncTask = _backgroundSyncTask;
            }
            if (runningBackgroundSyncTask != null)
            {
                await _logger.LogNoticeAsync("Synchronization waiting for background");
                // Raises the callback before blocking on the background task, unless a blob wait
                // already raised it.
                executeIfWaitRaiseOnce();
                await runningBackgroundSyncTask;
            }
        }

        /// <summary>
        /// Marks the instance as stopped, detaches every handler and disposes the blob and
        /// connectivity objects. It neither cancels the engine nor waits for a running background
        /// task.
        /// </summary>
        internal void Dispose()
        {
            _isStopped = true;
            _blobBackgroundSynchronization.DownloadBlobsFailed -= BlobBackgroundSynchronizationOnDownloadBlobsFailed;
            _blobBackgroundSynchronization.DownloadBlobsSuccessful -= BlobBackgroundSynchronizationOnDownloadBlobsSuccessful;
            _blobBackgroundSynchronization.UploadBlobsFailed -= BlobBackgroundSynchronizationOnUploadBlobsFailed;
            _blobBackgroundSynchronization.UploadBlobsSuccessful -= BlobBackgroundSynchronizationOnUploadBlobsSuccessful;
            _blobBackgroundSynchronization.Dispose();
            _networkConnectivity.NetworkStatusChanged -= NetworkConnectivityHandleOnNetworkStatusChanged;
            _networkConnectivity.Dispose();
        }

        /// <summary>
        /// In debug mode with no token, the upload is skipped and the method returns normally.
        /// </summary>
        internal async Task UploadBlobAsync(byte[] data, string fileName)
        {
            var networkCommunicationParams = CreateBlobsSynchronizationNetworkParams();
            var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            var baseUrl = ApplicationSessionContext.Instance.ServerBasePath;

            var debugWithoutToken = ApplicationSessionContext.Instance.DebugMode && token == null;
            if (debugWithoutToken == false)
            {
                await _blobBackgroundSynchronization.UploadBlobAsync(data, fileName, token.SessionId, baseUrl, networkCommunicationParams, _allowMobileConnectionForBlobs);
            }
        }

        /// <summary>
        /// Uploads blobs from the last successful upload time onward; when no such time is stored,
        /// nothing is uploaded.
        /// </summary>
        internal async Task UploadBlobsBeforeFullSync(System.Threading.CancellationToken cancellationToken)
        {
            var networkCommunicationParams = CreateBlobsSynchronizationNetworkParams();
            var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            var baseUrl = ApplicationSessionContext.Instance.ServerBasePath;
            var fromDateTime = LastSyncDate.GetLastSuccessfulUploadDateTime();
            if (fromDateTime != null)
            {
                await _blobBackgroundSynchronization.UploadBlobsBeforeFullSync(fromDateTime.Value, token.SessionId, baseUrl, networkCommunicationParams, cancellationToken);
            }
        }

        /// <summary>
        /// A blob upload is attempted on every call. Data sync and blob download only run when the
        /// network availability or mobile profile differs from the values recorded by the previous
        /// call. The current values are always recorded at the end, even when no token exists or a
        /// background sync is running.
        /// </summary>
        internal async Task ExecuteSyncAsync()
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                var isBackgroundSyncRunning = false;

                lock (_syncLock)
                {
                    isBackgroundSyncRunning = _backgroundSyncTask != null;
                }

                var networkCommunicationParams = CreateBlobsSynchronizationNetworkParams();
                var baseUrl = ApplicationSessionContext.Instance.ServerBasePath;
                var debugMode = ApplicationSessionContext.Instance.DebugMode;
                var currentNetworkAvailability = _networkConnectivity.GetIsNetworkAvailable();
                var currentIsMobileDataConnectionProfile = _networkConnectivity.IsMobileDataConnectionProfile;
                var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                var imagesAndDocumentsFolder = ApplicationSessionContext.Instance.ImagesAndDocumentsFolder;

                // Lets the method go on without a token in debug mode, but every blob call needing
                // token.SessionId is then skipped.
                var debugWithoutToken = (debugMode && token == null);

                if (token != null || debugWithoutToken)
                {
                    if (IsNetworkAvailableForBlobs() && !_isStopped && debugWithoutToken == false)
                    {
                        _blobBackgroundSynchronization.UploadBlobs(token.SessionId, baseUrl, networkCommunicationParams, _allowMobileConnectionForBlobs);
                    }

                    // Example: recorded (true, false) and current (true, true) differ, so work
                    // proceeds. Equal values end the call here, apart from the blob upload above.
                    if (!(_networkAvailability == currentNetworkAvailability
                        && _networkIsMobileDataConnectionProfile == currentIsMobileDataConnectionProfile))
                    {
                        // A change seen while a background sync is running is recorded below
                        // without starting anything, so it does not trigger work later.
                        if (!isBackgroundSyncRunning)
                        {
                            // The automatic-upload check runs first; the upload and download
                            // package queries then run on the thread pool.
                            if (IsNetworkAvailableForData() && !_isStopped && _synchronizationEngine.ExistsNotProcessedAutomaticUploadPackage())
                            {
                                ExistUploadPackages existUploadPackages = ExistUploadPackages.No;
                                await Task.Run(() => existUploadPackages = _synchronizationEngine.ExistsNotProcessedUploadPackage());

                                if (existUploadPackages != ExistUploadPackages.No)
                                {
                                    var existDownloadPackages = false;
                                    await Task.Run(() => existDownloadPackages = _synchronizationEngine.ExistsNotProcessedDownloadPackage());

                                    // Uses AutomaticUploadOnly when the pending uploads are all upload-only
                                    // or a download package is also pending. Otherwise it uses AutomaticNormal.
                                    var syncMode = (existUploadPackages == ExistUploadPackages.AllUploadOnly || existDownloadPackages) ? Ixritec.Sync.Contract.SyncMode.AutomaticUploadOnly : Ixritec.Sync.Contract.SyncMode.AutomaticNormal;

                                    await _logger.LogNoticeAsync("Network connectivity status changed. Background synchronization started SyncMode: {0}", syncMode);

                                    // Same check-and-start as in SynchronizeAsync. A
                                    // restricted-sync exception leaves here after the finally
                                    // releases _semaphoreSlim, and the network handler logs it.
                                    lock (_syncLock)
                                    {
                                        if (_backgroundSyncTask == null)
                                        {
                                            if (_synchronizationRepository.IsSynchronizationRestricted())
                                            {
                                                throw new InvalidOperationException("Background sync on test site is not allowed.");
                                            }

                                            _backgroundSyncTask = Task.Run(() => ExecuteSynchronization(syncMode, true));
                                            RunBackgroundSyncTask(_backgroundSyncTask);
                                        }
                                    }
                                }
                            }

                            // Blob download runs on a network change even when no upload package
                            // was pending.
                            if (IsNetworkAvailableForBlobs() && !_isStopped && debugWithoutToken == false)
                            {
                                _blobBackgroundSynchronization.DownloadBlobs(imagesAndDocumentsFolder, token.SessionId, baseUrl, networkCommunicationParams, _allowMobileConnectionForBlobs, debugMode);
                            }
                        }
                    }
                }

                _networkAvailability = currentNetworkAvailability;
                _networkIsMobileDataConnectionProfile = currentIsMobileDataConnectionProfile;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Async void event handler, so every exception is caught and logged; otherwise it would be
        /// raised on the synchronization context.
        /// </summary>
        private async void NetworkConnectivityHandleOnNetworkStatusChanged(object sender, EventArgs e)
        {
            try
            {
                await ExecuteSyncAsync();
            }
            catch (Exception ex)
            {
                await _logger.LogNoticeAsync("Network status change synchronization failed: {0}", ex.Message);
            }
        }

        /// <summary>
        /// The flag is set before cancelling, so checks that run during the cancel already see the
        /// stop. Cancel runs on the thread pool, and its exceptions are discarded.
        /// </summary>
        private async Task StopAsync()
        {
            _isStopped = true;
            await Task.Run(() =>
            {
                try
                {
                    _synchronizationEngine.Cancel();
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Fire-and-forget; the caller cannot wait for or observe the cancel.
        /// </summary>
        private async void Stop()
        {
            await StopAsync();
        }

        /// <summary>
        /// Clears the running-task slot when the task ends, also when the task faults.
        /// </summary>
        private async void RunBackgroundSyncTask(Task backgroundSyncTask)
        {
            try
            {
                await backgroundSyncTask;
            }
            catch (Exception ex)
            {
                // Only the message is logged; the exception is not rethrown to anyone.
                await _logger.LogNoticeAsync("Background synchronization failed: {0}", ex.Message);
            }
            finally
            {
                lock (_syncLock)
                {
                    _backgroundSyncTask = null;
                }
            }
        }

        /// <summary>
        /// Engine events are attached for one synchronous Start call, which runs on the thread pool
        /// thread from Task.Run, and are always detached in the finally.
        /// </summary>
        private async Task ExecuteSynchronization(Ixritec.Sync.Contract.SyncMode syncMode, bool resetCancelToken = false)
        {
            try
            {
                _synchronizationEngine.PackageUploaded += HandleOnPackageUploaded;
                _synchronizationEngine.UploadingPackageFailed += HandleOnUploadedPackageFailed;
                _synchronizationEngine.Uploading += HandleOnUploadStarted;
                _synchronizationEngine.Uploaded += HandleOnUploadFinished;

                var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();

                var syncInfo = await _synchronizationRepository.CreateSyncInfoAsync(token, syncMode);

                await _logger.LogNoticeAsync("Background synchronization started SyncMode: {0}", syncMode);

                var result = _synchronizationEngine.Start(syncInfo, resetCancelToken, true);
                // Download time is saved only for modes other than AutomaticUploadOnly and only
                // for ReturnCode 0.
                if (syncMode != Ixritec.Sync.Contract.SyncMode.AutomaticUploadOnly && result.ReturnCode == 0)
                {
                    HandleOnPackageDownloaded();
                }

                var synchronizationResult = new SynchronizationResult(new CoreSyncResult(result));
                await LogSyncResult(synchronizationResult, syncMode);

                _synchronizationRepository.SaveLastSyncResult(synchronizationResult);

                // Example: ReturnCode 0, 50 or 5000 never raise the failure event. Any other code
                // raises it unless IsNetworkError is true, such as a network exception with no
                // HTTP status.
                if (result.ReturnCode != 5000 && result.ReturnCode != 50 &&
                    result.ReturnCode != 0 && IsNetworkError(result) == false)
                {
                    ApplicationSessionContext.Instance.OnBackgroundSyncFailed(synchronizationResult);
                }

                // ReturnCode 0 saves success. Other codes, including 50 and 5000, save failure. A
                // network error leaves the saved status unchanged.
                if (result.ReturnCode == 0)
                {
                    LastSyncStatus.SaveBackgroundLastLastSynchronizationDataStatus(true);
                }
                else
                {
                    if (IsNetworkError(result) == false)
                    {
                        LastSyncStatus.SaveBackgroundLastLastSynchronizationDataStatus(false);
                    }
                }
            }
            finally
            {
                _synchronizationEngine.PackageUploaded -= HandleOnPackageUploaded;
                _synchronizationEngine.UploadingPackageFailed -= HandleOnUploadedPackageFailed;
                _synchronizationEngine.Uploading -= HandleOnUploadStarted;
                _synchronizationEngine.Uploaded -= HandleOnUploadFinished;
                // If Start ended without the Uploaded event, this resets the flag so
                // IsUploadDataRunning does not stay true.
                if (_isUploadDataRunning)
                {
                    OnUploadDataFinished();
                }
            }
        }

        private async Task LogSyncResult(SynchronizationResult result, Ixritec.Sync.Contract.SyncMode syncMode)
        {
            // The detail message is logged only when details differ from EmptyDetails; the summary
            // line is always logged.
            if (result.CoreSyncResult.ReturnCodeDetails != ReturnCodeDetails.EmptyDetails)
            {
                await _logger.LogNoticeAsync(_synchronizationRepository.ConvertReturnCodeDetailsToMessage(result.CoreSyncResult.ReturnCodeDetails));
            }

            await _logger.LogNoticeAsync("Background synchronization finished SyncMode: {0} ReturnCode: {1} ReturnCodeDetails: {2}",
                                         syncMode, result.CoreSyncResult.ReturnCode, result.CoreSyncResult.ReturnCodeDetails);
        }

        /// <summary>
        /// Async void: saving the date and raising the event happen after the log write completes.
        /// </summary>
        private async void HandleOnPackageUploaded(object sender, SyncUploadPackageEventArgs e)
        {
            await _logger.LogNoticeAsync("Background synchronization HandleOnPackageUploaded PackageCreateDateTime: {0}", e.PackageCreateDateTime);
            // Saves the package creation time reported by the engine, not the current time.
            LastSyncDate.SaveUpload(e.PackageCreateDateTime);
            ApplicationSessionContext.Instance.OnBackgroundSyncPackageUploaded(new BackgroundSyncUploadPackageEventArgs(e.PackageCreateDateTime));
        }

        private async void HandleOnUploadedPackageFailed(object sender, SyncUploadPackageEventArgs e)
        {
            await _logger.LogNoticeAsync("Background synchronization HandleOnUploadedPackageFailed PackageCreateDateTime: {0}", e.PackageCreateDateTime);
            ApplicationSessionContext.Instance.OnBackgroundSyncUploadingPackageFailed(new BackgroundSyncUploadPackageEventArgs(e.PackageCreateDateTime));
        }

        private async void HandleOnPackageDownloaded()
        {
            await _logger.LogNoticeAsync("Background synchronization HandleOnPackageDownloaded");
            // Unlike uploads, the download date is the current time from CurrentDateTime.
            LastSyncDate.SaveDownload(CurrentDateTime.Instance.Get());
            ApplicationSessionContext.Instance.OnBackgroundSyncPackageDownloaded();
        }

        private bool IsNetworkAvailableForData()
        {
            // True when a network is available and either mobile data is allowed or the connection
            // is not a mobile data profile. Example: allowed false and mobile true gives false.
            return _networkConnectivity.GetIsNetworkAvailable() && (_allowMobileConnectionForData
                                                                        || (_allowMobileConnectionForData == false && _networkConnectivity.IsMobileDataConnectionProfile == false));
        }

        private bool IsNetworkAvailableForBlobs()
        {
            return _networkConnectivity.GetIsNetworkAvailable() && (_allowMobileConnectionForBlobs
                                                                     || (_allowMobileConnectionForBlobs == false && _networkConnectivity.IsMobileDataConnectionProfile == false));
        }

        /// <summary>
        /// Returns whether a download package existed. If one did, blob downloads are stopped,
        /// awaited and their folder cleared. Then, holding the static repository semaphore, it
        /// stops the application layer, processes the package, optionally creates an upload
        /// package, prepares missing blobs, resumes downloads and restarts the layer. Caches,
        /// language and documents are handled after the semaphore is released.
        /// </summary>
        private async Task<bool> ProcessNotProcessedDownloadPackageAsync(Action<string, string> createUploadPackageAction)
        {
            bool existsNotProcessedDownloadPackage = false;
            await Task.Run(() =>
                {
                    existsNotProcessedDownloadPackage = ApplicationSessionContext.Instance.SynchronizationEngine.ExistsNotProcessedDownloadPackage();
                });

            if (existsNotProcessedDownloadPackage)
            {
                _blobBackgroundSynchronization.StopDownload();
                await _blobBackgroundSynchronization.WaitForDownloadAsync(null);
                await _blobBackgroundSynchronization.ClearBlobsFolderForDownloadAsync();

                var imagesAndDocumentsFolder = ApplicationSessionContext.Instance.ImagesAndDocumentsFolder;

                string connectionString;
                try
                {
                    await SynchronizationRepository.SemaphoreSlim.WaitAsync();

                    await _synchronizationRepository.StopApplicationLayerAsync();

                    connectionString = _synchronizationRepository.CreateConnectionString();
                    var key = await ApplicationSessionContext.Instance.DbKeyProvider.GetActualKeyAsync();

                    await Task.Run(() =>
                                   {
                                       // Processing and the optional upload package run in one
                                       // thread pool step, so the upload package is built from the
                                       // just-processed data before the application layer
                                       // restarts.
                                       ApplicationSessionContext.Instance.SynchronizationEngine.ProcessDownloadPackage(connectionString, key, true, false);

                                       if (createUploadPackageAction != null)
                                       {
                                           createUploadPackageAction(connectionString, key);
                                       }
                                   });

                    await _logger.LogNoticeAsync("Download package processed");
                    if (createUploadPackageAction != null)
                    {
                        await _logger.LogNoticeAsync("Background synchronization upload package created");
                    }

                    // Missing blobs are found from the processed data; ContinueDownload then
                    // undoes the StopDownload called above.
                    await _blobBackgroundSynchronization.PrepareMissingBlobsForDownloadAsync(imagesAndDocumentsFolder, connectionString, key);
                    _blobBackgroundSynchronization.ContinueDownload();

                    // The second argument tells the layer whether an upload package was created in
                    // this step.
                    await _synchronizationRepository.StartApplicationLayerAsync(true, createUploadPackageAction != null);
                }
                finally
                {
                    // Released in the finally so a failure during processing does not leave other
                    // repository users blocked.
                    SynchronizationRepository.SemaphoreSlim.Release();
                }

                await _synchronizationRepository.ClearCachesAfterDownloadDataProcessed(true);
                await _synchronizationRepository.SaveLastSyncLanguageToAppSettings(true);

                var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                var debugMode = ApplicationSessionContext.Instance.DebugMode;
                
                await _synchronizationRepository.DownloadSalesFolderDocumentIfNeededAsync(_allowMobileConnectionForBlobs, null);
                
                // Downloads restart here with a fresh token and network parameters, after caches
                // and settings are updated.
                _blobBackgroundSynchronization.DownloadBlobs(imagesAndDocumentsFolder, token.SessionId, ApplicationSessionContext.Instance.ServerBasePath, CreateBlobsSynchronizationNetworkParams(), _allowMobileConnectionForBlobs, debugMode);
            }

            return existsNotProcessedDownloadPackage;
        }

        /// <summary>
        /// Uses the same stop, work and restart pattern under the repository semaphore as download
        /// processing. The connection string is built before the semaphore is taken.
        /// </summary>
        private async Task CreateUploadPackage(Ixritec.Sync.Contract.SyncMode syncMode)
        {
            await _logger.LogNoticeAsync("Create upload package started SyncMode: {0}", syncMode);
            var connectionString = _synchronizationRepository.CreateConnectionString();

            try
            {
                await SynchronizationRepository.SemaphoreSlim.WaitAsync();

                await _synchronizationRepository.StopApplicationLayerAsync();

                var key = await ApplicationSessionContext.Instance.DbKeyProvider.GetActualKeyAsync();

                await Task.Run(() =>
                {
                    _synchronizationEngine.CreateUploadPackage(connectionString, key, syncMode, true);
                });

                await _synchronizationRepository.StartApplicationLayerAsync(false, true);
            }
            finally
            {
                SynchronizationRepository.SemaphoreSlim.Release();
            }

            await _logger.LogNoticeAsync("Create upload package finished SyncMode: {0}", syncMode);
        }

        /// <summary>
        /// True only when a communication exception exists and has no HTTP status. Example: a
        /// status of 500 gives false, and no status gives true.
        /// </summary>
        private bool IsNetworkError(Ixritec.Sync.Client.Core.SyncResult syncResult)
        {
            if (syncResult.NetworkCommunicationException != null)
            {
                return syncResult.NetworkCommunicationException.HttpStatusCode.HasValue == false;
            }

            return false;
        }

        /// <summary>
        /// Called once from the constructor; the blob synchronizer shares this instance's
        /// connectivity object for its own network checks.
        /// </summary>
        private BlobBackgroundSynchronization CreateBlobSynchronization()
        {
            var connectionFactory = ApplicationSessionContext.Instance.ConnectionFactory;
            var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
            var blobStorageUrlProvider = new BlobStorageUrlProvider(networkClientFactory);
            var blobStorageService = new BlobStorageService(networkClientFactory);
            var workingFolder = ApplicationSessionContext.Instance.WorkingFolder;

            return new BlobBackgroundSynchronization(connectionFactory, blobStorageUrlProvider, blobStorageService, _networkConnectivity, workingFolder, null);
        }

        /// <summary>
        /// A new object on each call, with no client certificate or server credential.
        /// </summary>
        private NetworkCommunicationParams CreateBlobsSynchronizationNetworkParams()
        {
            return new NetworkCommunicationParams
                   {
                       Certificate = null,
                       ServerCredential = null,
                   };
        }

        /// <summary>
        /// Each blob event stores only a success or failure flag in LastSyncStatus.
        /// </summary>
        private void BlobBackgroundSynchronizationOnUploadBlobsSuccessful(object sender, EventArgs e)
        {
            LastSyncStatus.SaveLastSynchronizationUploadBlobStatus(true);
        }

        private void BlobBackgroundSynchronizationOnUploadBlobsFailed(object sender, EventArgs e)
        {
            LastSyncStatus.SaveLastSynchronizationUploadBlobStatus(false);
        }

        private void BlobBackgroundSynchronizationOnDownloadBlobsSuccessful(object sender, EventArgs e)
        {
            LastSyncStatus.SaveLastSynchronizationDownloadBlobStatus(true);
        }

        private void BlobBackgroundSynchronizationOnDownloadBlobsFailed(object sender, EventArgs e)
        {
            LastSyncStatus.SaveLastSynchronizationDownloadBlobStatus(false);
        }

        private void HandleOnUploadStarted(object sender, EventArgs e)
        {
            OnUploadDataStarted();
        }

        private void HandleOnUploadFinished(object sender, EventArgs e)
        {
            OnUploadDataFinished();
        }

        /// <summary>
        /// Both transitions notify UploadSyncManager so listeners can read the new
        /// IsUploadDataRunning value.
        /// </summary>
        private void OnUploadDataStarted()
        {
            _isUploadDataRunning = true;
            ApplicationSessionContext.Instance.UploadSyncManager.RaiseOnUploadSyncStatusChanged();
        }

        private void OnUploadDataFinished()
        {
            _isUploadDataRunning = false;
            ApplicationSessionContext.Instance.UploadSyncManager.RaiseOnUploadSyncStatusChanged();
        }
    }

    /// <summary>
    /// Only this assembly can create it, and the result cannot be changed from outside because the
    /// setter is private.
    /// </summary>
    public class BackgroundSyncFailedEventArgs : EventArgs
    {
        internal BackgroundSyncFailedEventArgs(SynchronizationResult synchronizationResult)
        {
            SynchronizationResult = synchronizationResult;
        }

        public SynchronizationResult SynchronizationResult { get; private set; }
    }

    /// <summary>
    /// Carries the engine's package creation time when package uploaded and upload failed
    /// notifications are raised.
    /// </summary>
    public class BackgroundSyncUploadPackageEventArgs : EventArgs
    {
        internal BackgroundSyncUploadPackageEventArgs(DateTime packageCreateDateTime)
        {
            PackageCreateDateTime = packageCreateDateTime;
        }

        public DateTime PackageCreateDateTime { get; private set; }
    }
}
