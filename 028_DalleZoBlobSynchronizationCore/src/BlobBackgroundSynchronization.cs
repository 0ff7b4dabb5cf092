using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using NetworkCommunicationException = DalleZo.Core.Implementations.NetworkCommunication.NetworkCommunicationException;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Interfaces.Database;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace DalleZo.BlobSynchronization.Core
{
    /// <summary>
    /// Coordinates one download side and one upload side that can run at the same time, each with
    /// its own lock, task, token source and stop flag.
    /// </summary>
    public class BlobBackgroundSynchronization : IDisposable
    {
        /// <summary>
        /// Helper built in the constructor that supplies the sync folder, storage calls, the temp
        /// folder and the logger.
        /// </summary>
        private readonly BlobSynchronizationCore _blobSynchronizationCore;
        private readonly IDbConnectionFactory _dbConnectionFactory;
        private readonly INetworkConnectivity _networkConnectivity;
        /// <summary>
        /// Separate lock objects for download and upload, so stopping or checking one side never
        /// waits on the other.
        /// </summary>
        private readonly object _syncDownloadLock;
        private readonly object _syncUploadLock;
        /// <summary>
        /// Blob names that are never given download placeholders; a null constructor argument
        /// becomes an empty set.
        /// </summary>
        private readonly HashSet<string> _exceptionalBlobList;
        /// <summary>
        /// Static, so log writes from every instance are serialized; it also guards the lazy
        /// creation of _logger.
        /// </summary>
        private static readonly SemaphoreSlim _logMessageLock = new SemaphoreSlim(1);

        /// <summary>
        /// Non-null while a download run is in flight. DownloadBlobs sets it and RunDownloadTask
        /// clears it, both under _syncDownloadLock, and IsRunning reads it.
        /// </summary>
        private Task _downloadTask;
        private Task _uploadTask;
        /// <summary>
        /// A new source is made for each run and the field is set back to null when that run ends.
        /// </summary>
        private CancellationTokenSource _downloadCancellationToken;
        private CancellationTokenSource _uploadCancellationToken;
        /// <summary>
        /// Set by StopDownload and cleared by ContinueDownload; while it is true DownloadBlobs
        /// starts nothing. It is read without taking the lock.
        /// </summary>
        private Boolean _isDownloadStopped;
        private Boolean _isUploadStopped;
        /// <summary>
        /// Created by the first LogMessageAsync call while that call holds _logMessageLock.
        /// </summary>
        private Logger _logger;

        /// <summary>
        /// Raised after a run ends, but only when neither task field is set at that moment.
        /// </summary>
        public event EventHandler AllBackgroundActionFinished;
        /// <summary>
        /// The four result events below are raised at the end of each run, chosen by whether that
        /// run recorded an error.
        /// </summary>
        public event EventHandler UploadBlobsSuccessful;
        public event EventHandler UploadBlobsFailed;
        public event EventHandler DownloadBlobsSuccessful;
        public event EventHandler DownloadBlobsFailed;

        public BlobBackgroundSynchronization(IDbConnectionFactory dbConnectionFactory,
            IBlobStorageUrlProvider blobStorageUrlProvider, IBlobStorageService blobStorageService,
            INetworkConnectivity networkConnectivity, IFolder workingFolder, String[] exceptionalBlobList = null)
        {
            _blobSynchronizationCore = new BlobSynchronizationCore(
                blobStorageUrlProvider, blobStorageService, workingFolder);
            _syncDownloadLock = new Object();
            _syncUploadLock = new Object();
            _dbConnectionFactory = dbConnectionFactory;
            _networkConnectivity = networkConnectivity;
            _exceptionalBlobList = exceptionalBlobList == null
                ? new HashSet<string>()
                : new HashSet<String>(exceptionalBlobList);
        }

        /// <summary>
        /// Takes each lock in turn, so the answer is a snapshot that another thread can change
        /// right after it returns.
        /// </summary>
        public Boolean IsRunning
        {
            get
            {
                Boolean isDownloadRunning;
                lock (_syncDownloadLock)
                {
                    isDownloadRunning = _downloadTask != null;
                }

                Boolean isUploadRunning;
                lock (_syncUploadLock)
                {
                    isUploadRunning = _uploadTask != null;
                }

                return isDownloadRunning || isUploadRunning;
            }
        }

        public async Task ClearBlobsFolderForDownloadAsync()
        {
            await ClearDownloadBlobsFolderAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes disk files whose blob name is no longer in the database, then creates an empty
        /// placeholder in DownloadBlobs for each database blob that has no file on disk.
        /// </summary>
        public async Task PrepareMissingBlobsForDownloadAsync(IFolder folderWithBlobs, String connectionString,
            String key)
        {
            var downloadBlobsFolder = await GetDownloadBlobsFolderAsync().ConfigureAwait(false);
            using (var dbConnection = _dbConnectionFactory.Create(connectionString))
            {
                // The key is applied after Open and only when it is not blank.
                dbConnection.Open();
                if (!String.IsNullOrWhiteSpace(key))
                {
                    dbConnection.Key(key);
                }

                // The disk result is used as a map from blob name (Key) to file path (Value).
                var blobNamesInDb =
                    _blobSynchronizationCore.GetAllBlobNamesFromDatabase(dbConnection, _exceptionalBlobList);
                var blobsFromDisk = _blobSynchronizationCore.GetAllBlobsFromDisk(folderWithBlobs);
                // Sequence counter for placeholder names. It starts at 1 and only grows after a
                // file is created, so with missing blobs "a.jpg" and "b.png" the placeholders are
                // "1_a.jpg" and "2_b.png".
                var fileName = 1;

                // File.Delete is synchronous, so the deletions run on a thread-pool thread.
                await Task.Run(() =>
                {
                    foreach (var blobFromDisk in blobsFromDisk)
                    {
                        if (!blobNamesInDb.Contains(blobFromDisk.Key))
                        {
                            File.Delete(blobFromDisk.Value);
                        }
                    }
                });

                foreach (var blobName in blobNamesInDb)
                {
                    // Blobs that already have a file on disk, or are on the exceptional list, get
                    // no placeholder.
                    if (!blobsFromDisk.ContainsKey(blobName) && !_exceptionalBlobList.Contains(blobName))
                    {
                        var name = fileName + "_" + blobName;
                        try
                        {
                            await downloadBlobsFolder.CreateFileAsync(name).ConfigureAwait(false);
                            fileName++;
                        }
                        catch (Exception ex)
                        {
                            // When creation fails for a name ending in ".", the error is logged as
                            // a warning and that blob is skipped; the counter is not advanced, so
                            // the next placeholder reuses the number. Any other failure is
                            // rethrown and stops the loop, leaving the placeholders made so far.
                            if (name.EndsWith("."))
                            {
                                await LogWarningAsync(ex);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once. It checks the network and the stop flag before locking, then starts a
        /// run only if none is in flight, so repeated calls during a run do nothing.
        /// </summary>
        public void DownloadBlobs(IFolder folderWithBlobs, Guid sessionId, String baseUrl,
            NetworkCommunicationParams networkCommunicationParams, Boolean allowMobileConnection, Boolean debugMode)
        {
            if (IsNetworkAvailable(allowMobileConnection) && !_isDownloadStopped)
            {
                lock (_syncDownloadLock)
                {
                    if (_downloadTask == null)
                    {
                        _downloadCancellationToken = new CancellationTokenSource();
                        _downloadTask = Task.Run(() =>
                            StartDownloadBlobsAsync(folderWithBlobs, sessionId, baseUrl, networkCommunicationParams,
                                _downloadCancellationToken.Token, debugMode));
                        // RunDownloadTask is async void: the call returns at its first incomplete
                        // await, and the method goes on to watch the task and reset the fields
                        // when it ends.
                        RunDownloadTask();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the data to a new file in UploadBlobs, then asks for a background upload. If the
        /// network check fails, uploads are stopped or a run is already in flight, the file stays
        /// queued for a later UploadBlobs call.
        /// </summary>
        public async Task UploadBlobAsync(Byte[] data, String fileName, Guid sessionId, String baseUrl,
            NetworkCommunicationParams networkCommunicationParams, Boolean allowMobileConnection)
        {
            var uploadBlobsFolder = await GetUploadBlobsFolderAsync().ConfigureAwait(false);
            var uploadBlobFile = await uploadBlobsFolder.CreateFileAsync(fileName).ConfigureAwait(false);

            using (var stream = await uploadBlobFile.OpenStreamForWriteAsync().ConfigureAwait(false))
            {
                await stream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
            }

            UploadBlobs(sessionId, baseUrl, networkCommunicationParams, allowMobileConnection);
        }

        /// <summary>
        /// Same start pattern as DownloadBlobs; background runs pass true for copyToUploaded, so
        /// sent files are copied to UploadedBlobs and per-file errors do not stop the run.
        /// </summary>
        public void UploadBlobs(Guid sessionId, String baseUrl, NetworkCommunicationParams networkCommunicationParams,
            Boolean allowMobileConnection)
        {
            if (IsNetworkAvailable(allowMobileConnection) && !_isUploadStopped)
            {
                lock (_syncUploadLock)
                {
                    if (_uploadTask == null)
                    {
                        _uploadCancellationToken = new CancellationTokenSource();
                        _uploadTask = Task.Run(() =>
                            StartUploadBlobsAsync(sessionId, baseUrl, networkCommunicationParams, true,
                                _uploadCancellationToken.Token));
                        RunUploadTask();
                    }
                }
            }
        }

        /// <summary>
        /// Uploads inline on the caller's token instead of through _uploadTask, so this work does
        /// not show in IsRunning and is not guarded by _syncUploadLock.
        /// </summary>
        public async Task UploadBlobsBeforeFullSync(DateTime lastSuccessUploadData, Guid sessionId, String baseUrl,
            NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken)
        {
            // UploadedBlobs is looked up before the upload. The upload step creates it if it is
            // missing, and in that case it is left in place afterwards, because only a folder that
            // existed beforehand is deleted.
            var syncBlobFolder = await _blobSynchronizationCore.GetSyncBlobFolder().ConfigureAwait(false);
            var uploadedBlobsFolder =
                await syncBlobFolder.TryGetFolderAsync("UploadedBlobs").ConfigureAwait(false);
            // Queued files created after lastSuccessUploadData are deleted first, so only the
            // older ones are sent. With copyToUploaded false, a general upload error reaches the
            // caller and the final delete is skipped.
            await DeleteUploadBlobsAsync(lastSuccessUploadData).ConfigureAwait(false);
            await StartUploadBlobsAsync(sessionId, baseUrl, networkCommunicationParams, false, cancellationToken)
                .ConfigureAwait(false);
            if (uploadedBlobsFolder != null)
            {
                await uploadedBlobsFolder.DeleteAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The flag is set first, so no new run starts; the lock then makes sure the source being
        /// cancelled is the current run's. The flag stays set until ContinueDownload.
        /// </summary>
        public void StopDownload()
        {
            _isDownloadStopped = true;
            lock (_syncDownloadLock)
            {
                _downloadCancellationToken?.Cancel();
            }
        }

        public void StopUpload()
        {
            _isUploadStopped = true;
            lock (_syncUploadLock)
            {
                _uploadCancellationToken?.Cancel();
            }
        }

        /// <summary>
        /// Reads the task under the lock. The callback runs only when a run is in flight, and
        /// awaiting rethrows whatever that task ended with.
        /// </summary>
        public async Task WaitForUploadAsync(Action executeIfWait)
        {
            Task task;
            lock (_syncUploadLock)
            {
                task = _uploadTask;
            }

            if (task != null)
            {
                executeIfWait?.Invoke();
                await task;
            }
        }

        public async Task WaitForDownloadAsync(Action executeIfWait)
        {
            Task task;
            lock (_syncDownloadLock)
            {
                task = _downloadTask;
            }

            if (task != null)
            {
                executeIfWait?.Invoke();
                await task;
            }
        }

        /// <summary>
        /// Only clears the flag; the next DownloadBlobs call starts the run.
        /// </summary>
        public void ContinueDownload()
        {
            _isDownloadStopped = false;
        }

        public void ContinueUpload()
        {
            _isUploadStopped = false;
        }

        /// <summary>
        /// Cancels both sides and disposes their token sources without waiting for the running
        /// tasks.
        /// </summary>
        public void Dispose()
        {
            StopDownload();
            StopUpload();

            _downloadCancellationToken?.Dispose();
            _uploadCancellationToken?.Dispose();
        }

        /// <summary>
        /// For each placeholder, in sequence order: create a temp file, download the blob into it,
        /// copy it into folderWithBlobs under the blob name, then delete the placeholder. A
        /// placeholder is deleted only after a successful copy, so failed blobs are tried again on
        /// the next run.
        /// </summary>
        private async Task StartDownloadBlobsAsync(IFolder folderWithBlobs, Guid sessionId, String baseUrl,
            NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken,
            Boolean debugMode)
        {
            var blobsForBackgroundDownload = await GetBlobsForBackgroundDownloadAsync().ConfigureAwait(false);
            var tempFolder = await _blobSynchronizationCore.CreateTempFolderAsync().ConfigureAwait(false);
            Exception exception = null;
            var successDownloadedBlobs = 0;
            var failedBlobs = new List<String>();
            var wasError = false;
            var isCancelled = false;

            try
            {
                // The read session is set up only when there is at least one placeholder.
                if (blobsForBackgroundDownload.Any())
                {
                    await _blobSynchronizationCore.LogAsync("Blob background download synchronization start.")
                        .ConfigureAwait(false);
                    await _blobSynchronizationCore
                        .SetBlobStorageServiceDataAsync(baseUrl, "r", networkCommunicationParams, sessionId,
                            cancellationToken).ConfigureAwait(false);
                }

                foreach (var downloadFile in blobsForBackgroundDownload)
                {
                    Exception downloadException = null;
                    // This throw is outside the inner try, so the outer catch records it as an
                    // error. A cancel during a file only marks isCancelled, but the next pass
                    // throws here, so a cancelled run usually ends with DownloadBlobsFailed.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Drops the sequence prefix: "12_photo_1.jpg" gives "photo_1.jpg".
                    var blobName = GetNameWithoutSequenceNumber(downloadFile);
                    var fileName = blobName;
                    IFile tmpFile = null;
                    try
                    {
                        tmpFile = await tempFolder.CreateFileAsync(fileName, true, cancellationToken)
                            .ConfigureAwait(false);
                        await _blobSynchronizationCore.DownloadBlobAsync(tmpFile, sessionId, cancellationToken,
                                LogNoticeAsync)
                            .ConfigureAwait(false);
                        await tmpFile.CopyAsync(folderWithBlobs, blobName, true, cancellationToken).ConfigureAwait(false);
                        await downloadFile.DeleteAsync(cancellationToken).ConfigureAwait(false);
                        successDownloadedBlobs++;
                    }
                    catch (OperationCanceledException)
                    {
                        failedBlobs.Add(downloadFile.Name);
                        isCancelled = true;
                    }
                    catch (NetworkCommunicationException networkEx)
                    {
                        // A network failure that carries an HTTP status counts as an error. One
                        // without a status, such as a lost connection, only lists the blob as
                        // failed, and the run can still report success.
                        if (networkEx.HttpStatusCode != null)
                        {
                            wasError = true;
                        }

                        failedBlobs.Add(downloadFile.Name);
                    }
                    catch (Exception ex)
                    {
                        downloadException = ex;
                        wasError = true;
                        failedBlobs.Add(downloadFile.Name);
                    }

                    // The exception is logged after the catch, with the blob name included.
                    if (downloadException != null)
                    {
                        await LogExceptionAsync(downloadException, blobName).ConfigureAwait(false);
                    }

                    // The temp file is deleted whether the blob succeeded or not.
                    if (tmpFile != null)
                    {
                        await tmpFile.DeleteAsync(cancellationToken).ConfigureAwait(false);
                    }

                    downloadException = null;
                    tmpFile = null;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                wasError = true;
            }

            // The summary covers placeholders reached before any outer exception; blobs not
            // reached are not in failedBlobs.
            if (blobsForBackgroundDownload.Any())
            {
                await _blobSynchronizationCore
                    .LogAsync("Succesfully downloaded: {0}/{1}", successDownloadedBlobs, blobsForBackgroundDownload.Length)
                    .ConfigureAwait(false);
                if (failedBlobs.Any())
                {
                    await _blobSynchronizationCore.LogAsync("Not downloaded:").ConfigureAwait(false);
                    foreach (var failedBlob in failedBlobs)
                    {
                        await _blobSynchronizationCore.LogAsync(failedBlob).ConfigureAwait(false);
                    }
                }

                if (isCancelled)
                {
                    await _blobSynchronizationCore.LogAsync("Blob background download synchronization end. (cancelled)")
                        .ConfigureAwait(false);
                }
                else
                {
                    await _blobSynchronizationCore.LogAsync("Blob background download synchronization end.")
                        .ConfigureAwait(false);
                }
            }

            if (exception != null)
            {
                await LogExceptionAsync(exception).ConfigureAwait(false);
            }

            if (wasError)
            {
                OnDownloadBlobsFailed();
            }
            else
            {
                OnDownloadBlobsSuccessful();
            }
        }


        /// <summary>
        /// copyToUploaded is true for background runs: each sent file is copied to UploadedBlobs
        /// and errors are only logged. When it is false, nothing is copied and the first general
        /// error is rethrown.
        /// </summary>
        private async Task StartUploadBlobsAsync(Guid sessionId, String baseUrl,
            NetworkCommunicationParams networkCommunicationParams, Boolean copyToUploaded,
            CancellationToken cancellationToken)
        {
            // Logs the certificate alias and user name, and writes the password as a mask only.
            await LogNoticeAsync(
                $"StartUploadBlobsAsync is running. sessionId: {sessionId}, baseUrl: {baseUrl}, networkCommunicationParams.Alias: {(networkCommunicationParams.Certificate != null ? networkCommunicationParams.Certificate.Alias : string.Empty)}, networkCommunicationParams.User: {(networkCommunicationParams.ServerCredential != null ? networkCommunicationParams.ServerCredential.UserName : string.Empty)}, networkCommunicationParams.Pass: {(networkCommunicationParams.ServerCredential != null ? "***" : string.Empty)}, copyToUploaded: {copyToUploaded.ToString()}").ConfigureAwait(false);
            var uploadBlobs = await GetUploadBlobsAsync().ConfigureAwait(false);
            // This creates UploadedBlobs even when copyToUploaded is false.
            var uploadedFolder = await GetUploadedFolderAsync().ConfigureAwait(false);
            var uploadedBlobs = 0;
            var isCancelled = false;
            await LogNoticeAsync(
                $"StartUploadBlobsAsync uploadBlobs.Count: {uploadBlobs.Length}, uploadedFolder.Path: {uploadedFolder.Path}, uploadedFolder.Name: {uploadedFolder.Name}").ConfigureAwait(false);

            Exception exception = null;
            var wasError = false;
            var isNetworkError = false;

            try
            {
                // The write session is set up only when files are queued.
                if (uploadBlobs.Any())
                {
                    await _blobSynchronizationCore.LogAsync("Blob background upload synchronization start.")
                        .ConfigureAwait(false);
                    await _blobSynchronizationCore
                        .SetBlobStorageServiceDataAsync(baseUrl, "w", networkCommunicationParams, sessionId,
                            cancellationToken).ConfigureAwait(false);
                }

                foreach (var uploadBlob in uploadBlobs)
                {
                    await LogNoticeAsync($"StartUploadBlobsAsync sessionId: {sessionId}, uploadBlob: {uploadBlob.Name}")
                        .ConfigureAwait(false);
                    Exception ex = null;
                    Exception warningEx = null;
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        // Order per file: upload, count, optional copy, delete. If the copy or the
                        // delete fails, the blob is already counted as uploaded and its file stays
                        // queued.
                        await _blobSynchronizationCore.UploadBlobAsync(uploadBlob, sessionId, cancellationToken,
                            LogNoticeAsync).ConfigureAwait(false);
                        uploadedBlobs++;
                        await LogNoticeAsync(
                                $"StartUploadBlobsAsync UploadBlobAsync sessionId: {sessionId}, uploadBlob: {uploadBlob.Name}")
                            .ConfigureAwait(false);
                        if (copyToUploaded)
                        {
                            await uploadBlob.CopyAsync(uploadedFolder, uploadBlob.Name, true, cancellationToken)
                                .ConfigureAwait(false);
                            await LogNoticeAsync(
                                    $"StartUploadBlobsAsync CopyAsync sessionId: {sessionId}, uploadBlob: {uploadBlob.Name}")
                                .ConfigureAwait(false);
                        }

                        await uploadBlob.DeleteAsync(cancellationToken).ConfigureAwait(false);
                        await LogNoticeAsync(
                                $"StartUploadBlobsAsync DeleteAsync sessionId: {sessionId}, uploadBlob: {uploadBlob.Name}")
                            .ConfigureAwait(false);
                    }
                    catch (OperationCanceledException ex2)
                    {
                        warningEx = ex2;
                        isCancelled = true;
                    }
                    catch (NetworkCommunicationException networkEx)
                    {
                        // A status code means the server answered, so it counts as an error. No
                        // status means a connection problem, which only changes the final log
                        // line.
                        if (networkEx.HttpStatusCode != null)
                        {
                            wasError = true;
                        }
                        else
                        {
                            isNetworkError = true;
                        }

                        warningEx = networkEx;
                    }
                    catch (Exception ex2)
                    {
                        ex = ex2;
                        wasError = true;
                    }

                    // With copyToUploaded false, the error is logged, rethrown, caught by the
                    // outer catch, logged again, and rethrown to the caller at the end.
                    if (ex != null)
                    {
                        await LogExceptionAsync(ex).ConfigureAwait(false);

                        if (!copyToUploaded)
                        {
                            await LogNoticeAsync(
                                    $"StartUploadBlobsAsync end sessionId: {sessionId}, uploadBlob: {uploadBlob.Name}")
                                .ConfigureAwait(false);
                            throw ex;
                        }
                    }

                    if (warningEx != null)
                    {
                        await LogWarningAsync(warningEx).ConfigureAwait(false);
                    }

                    await LogNoticeAsync(
                            $"StartUploadBlobsAsync end sessionId: {sessionId}, uploadBlob: {uploadBlob.Name}")
                        .ConfigureAwait(false);
                    ex = null;
                    warningEx = null;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                wasError = true;
            }

            if (uploadBlobs.Any())
            {
                await _blobSynchronizationCore.LogAsync("Succesfully uploaded: {0}/{1}", uploadedBlobs, uploadBlobs.Length)
                    .ConfigureAwait(false);
                // Lists the entries from index uploadedBlobs to the end: with 5 files and 3
                // uploaded, it lists the names at indices 3 and 4.
                if (uploadedBlobs < uploadBlobs.Length)
                {
                    await _blobSynchronizationCore.LogAsync("Not sent:").ConfigureAwait(false);
                    for (var i = uploadedBlobs; i < uploadBlobs.Length; i++)
                    {
                        await _blobSynchronizationCore.LogAsync(uploadBlobs[i].Name).ConfigureAwait(false);
                    }
                }

                // Only one end message is written, in this priority: error, then cancelled, then
                // connection problem, then normal.
                if (wasError)
                {
                    await _blobSynchronizationCore.LogAsync("Blob background  upload synchronization end. (unknown error)")
                        .ConfigureAwait(false);
                }
                else if (isCancelled)
                {
                    await _blobSynchronizationCore
                        .LogAsync("Blob background  upload synchronization end. (cancelled)").ConfigureAwait(false);
                }
                else if (isNetworkError)
                {
                    await _blobSynchronizationCore.LogAsync("Blob background  upload synchronization end. (connection problem)")
                        .ConfigureAwait(false);
                }
                else
                {
                    await _blobSynchronizationCore.LogAsync("Blob background  upload synchronization end.")
                        .ConfigureAwait(false);
                }
            }

            // When copyToUploaded is false the exception is rethrown here, before any upload event
            // is raised.
            if (exception != null)
            {
                await LogExceptionAsync(exception).ConfigureAwait(false);

                if (!copyToUploaded)
                {
                    await LogNoticeAsync("StartUploadBlobsAsync finished. SessionID: " + sessionId)
                        .ConfigureAwait(false);
                    throw exception;
                }
            }

            if (wasError)
            {
                OnUploadBlobsFailed();
            }
            else
            {
                OnUploadBlobsSuccessful();
            }

            await LogNoticeAsync("StartUploadBlobsAsync finished. SessionID: " + sessionId).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns an empty array when DownloadBlobs does not exist. Files are sorted by numeric
        /// prefix, so "10_x" comes after "9_y", not before it as in text order.
        /// </summary>
        private async Task<IFile[]> GetBlobsForBackgroundDownloadAsync()
        {
            IFile[] result = new IFile[0];
            var syncBlobFolder = await _blobSynchronizationCore.GetSyncBlobFolder().ConfigureAwait(false);
            var backgroundDownloadFolder =
                await syncBlobFolder.TryGetFolderAsync("DownloadBlobs").ConfigureAwait(false);
            if (backgroundDownloadFolder != null)
            {
                var files = await backgroundDownloadFolder.GetFilesAsync().ConfigureAwait(false);
                result = files.OrderBy(GetBlobSequenceNumber).ToArray();
            }

            return result;
        }

        /// <summary>
        /// int.Parse throws for a name without a numeric prefix. That happens before
        /// StartDownloadBlobsAsync's try, so the task faults, no download event is raised, and
        /// RunDownloadTask logs the failure.
        /// </summary>
        private static Int32 GetBlobSequenceNumber(IFile file)
        {
            return int.Parse(file.Name.Split('_')[0]);
        }

        /// <summary>
        /// Cuts everything up to and including the first underscore. A name without an underscore
        /// makes Substring throw, which the download loop's outer catch records as an error.
        /// </summary>
        private String GetNameWithoutSequenceNumber(IFile file)
        {
            var parts = file.Name.Split('_');
            return file.Name.Substring(parts[0].Length + 1);
        }

        /// <summary>
        /// True when a network is available and either mobile data is allowed or the current
        /// profile is not mobile data.
        /// </summary>
        private Boolean IsNetworkAvailable(Boolean allowMobileConnection)
        {
            return _networkConnectivity.GetIsNetworkAvailable() &&
                   (allowMobileConnection || !allowMobileConnection &&
                       !_networkConnectivity.IsMobileDataConnectionProfile);
        }

        /// <summary>
        /// Being async void, it catches everything itself, because an exception escaping here could
        /// not be observed by any caller.
        /// </summary>
        private async void RunDownloadTask()
        {
            Exception exception = null;
            try
            {
                await LogNoticeAsync("RunDownloadTask is running").ConfigureAwait(false);
                // Any exception from the task, including cancellation, is recorded and logged at
                // the end. The reset below still runs, so later DownloadBlobs calls can start a
                // new run.
                try
                {
                    await _downloadTask.ConfigureAwait(false);
                }
                catch (Exception taskEx)
                {
                    exception = taskEx;
                }
                await LogNoticeAsync("RunDownloadTask finished").ConfigureAwait(false);
                lock (_syncDownloadLock)
                {
                    _downloadTask = null;
                    _downloadCancellationToken = null;
                }

                // Fires only if the upload field is also null at this moment, so the event follows
                // the end of the last busy side.
                if (!IsRunning)
                {
                    OnAllActionFinished();
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            if (exception != null)
            {
                // Task errors and errors from this method's own steps both end up in this one log
                // entry.
                await LogExceptionAsync("RunDownloadTask failed:" + exception).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same watch, reset and finish steps as RunDownloadTask, on the upload fields and lock.
        /// </summary>
        private async void RunUploadTask()
        {
            Exception exception = null;
            try
            {
                await LogNoticeAsync("RunUploadTask is running").ConfigureAwait(false);
                try
                {
                    await _uploadTask.ConfigureAwait(false);
                }
                catch (Exception taskEx)
                {
                    exception = taskEx;
                }
                // The fields are cleared even after a faulted or cancelled task, so a later
                // UploadBlobs call can start a fresh run.
                await LogNoticeAsync("RunUploadTask finished").ConfigureAwait(false);
                lock (_syncUploadLock)
                {
                    _uploadTask = null;
                    _uploadCancellationToken = null;
                }

                if (!IsRunning)
                {
                    OnAllActionFinished();
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            if (exception != null)
            {
                await LogExceptionAsync("RunUploadTask failed:" + exception).ConfigureAwait(false);
            }
        }

        private async Task LogWarningAsync(Exception exception)
        {
            await LogMessageAsync(exception.ToString(), LogLevel.Warning).ConfigureAwait(false);
        }

        private async Task LogExceptionAsync(String message)
        {
            await LogMessageAsync(message, LogLevel.Error).ConfigureAwait(false);
        }

        private async Task LogExceptionAsync(Exception exception)
        {
            await LogMessageAsync(exception.ToString(), LogLevel.Error).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the exception text, a newline, then the blob name in a single error entry.
        /// </summary>
        private async Task LogExceptionAsync(Exception exception, String blobName)
        {
            await LogMessageAsync(string.Format("{0}{1}{2}{3}{4}", "Exception: ", exception, Environment.NewLine, "Filename: ", blobName), LogLevel.Error).ConfigureAwait(false);
        }

        private async Task LogNoticeAsync(String message)
        {
            await LogMessageAsync(message, LogLevel.Notice).ConfigureAwait(false);
        }

        /// <summary>
        /// The logger is created inside the semaphore, so two first messages cannot create two
        /// loggers. Error and Warning map to their own calls, and any other level is logged as a
        /// notice.
        /// </summary>
        private async Task LogMessageAsync(string message, LogLevel logLevel)
        {
            try
            {
                // WaitAsync is inside the try, so the finally releases the semaphore in every case
                // once it is held.
                await _logMessageLock.WaitAsync().ConfigureAwait(false);
                if (_logger == null)
                {
                    _logger = await _blobSynchronizationCore.CreateLoggerAsync("BlobBackgroundSynchronization")
                        .ConfigureAwait(false);
                }

                switch (logLevel)
                {
                    case LogLevel.Error:
                        await _logger.LogErrorAsync(message).ConfigureAwait(false);
                        break;
                    case LogLevel.Warning:
                        await _logger.LogWarningAsync(message).ConfigureAwait(false);
                        break;
                    default:
                        await _logger.LogNoticeAsync(message).ConfigureAwait(false);
                        break;
                }
            }
            finally
            {
                _logMessageLock.Release();
            }
        }

        /// <summary>
        /// Returns DownloadBlobs, creating it under the sync folder if it is missing; the two
        /// methods below do the same for UploadBlobs and UploadedBlobs.
        /// </summary>
        private async Task<IFolder> GetDownloadBlobsFolderAsync()
        {
            var syncBlobFolder = await _blobSynchronizationCore.GetSyncBlobFolder().ConfigureAwait(false);
            var downloadBlobsFolder = await syncBlobFolder.TryGetFolderAsync("DownloadBlobs").ConfigureAwait(false);
            if (downloadBlobsFolder == null)
            {
                downloadBlobsFolder = await syncBlobFolder.CreateFolderAsync("DownloadBlobs").ConfigureAwait(false);
            }

            return downloadBlobsFolder;
        }

        private async Task<IFolder> GetUploadBlobsFolderAsync()
        {
            var syncBlobFolder = await _blobSynchronizationCore.GetSyncBlobFolder().ConfigureAwait(false);
            var uploadBlobsFolder = await syncBlobFolder.TryGetFolderAsync("UploadBlobs").ConfigureAwait(false);
            if (uploadBlobsFolder == null)
            {
                uploadBlobsFolder = await syncBlobFolder.CreateFolderAsync("UploadBlobs").ConfigureAwait(false);
            }

            return uploadBlobsFolder;
        }

        private async Task<IFolder> GetUploadedFolderAsync()
        {
            var syncBlobFolder = await _blobSynchronizationCore.GetSyncBlobFolder().ConfigureAwait(false);
            var uploadedBlobsFolder = await syncBlobFolder.TryGetFolderAsync("UploadedBlobs").ConfigureAwait(false);
            if (uploadedBlobsFolder == null)
            {
                uploadedBlobsFolder = await syncBlobFolder.CreateFolderAsync("UploadedBlobs").ConfigureAwait(false);
            }

            return uploadedBlobsFolder;
        }

        /// <summary>
        /// Deletes the placeholder files but keeps the folder itself, and does nothing when the
        /// folder is missing.
        /// </summary>
        private async Task ClearDownloadBlobsFolderAsync()
        {
            var syncBlobFolder = await _blobSynchronizationCore.GetSyncBlobFolder().ConfigureAwait(false);
            var downloadBlobsFolder =
                await syncBlobFolder.TryGetFolderAsync("DownloadBlobs").ConfigureAwait(false);
            if (downloadBlobsFolder != null)
            {
                var downloadBlobs = await downloadBlobsFolder.GetFilesAsync().ConfigureAwait(false);
                foreach (var downloadBlob in downloadBlobs)
                {
                    await downloadBlob.DeleteAsync().ConfigureAwait(false);
                }
            }
        }

        private async Task<IFile[]> GetUploadBlobsAsync()
        {
            var uploadBlobsFolder = await GetUploadBlobsFolderAsync().ConfigureAwait(false);
            return await uploadBlobsFolder.GetFilesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes queued files created strictly after the given time; a file created exactly at
        /// that time is kept.
        /// </summary>
        private async Task DeleteUploadBlobsAsync(DateTime lastSuccessUploadData)
        {
            var uploadBlobs = await GetUploadBlobsAsync().ConfigureAwait(false);

            foreach (var blob in uploadBlobs)
            {
                if (blob.DateCreated > lastSuccessUploadData)
                {
                    await blob.DeleteAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// These raisers run on whatever thread finishes the background work, usually a thread-pool
        /// thread, so handlers must not assume a UI thread.
        /// </summary>
        private void OnAllActionFinished()
        {
            AllBackgroundActionFinished?.Invoke(this, EventArgs.Empty);
        }

        private void OnUploadBlobsSuccessful()
        {
            UploadBlobsSuccessful?.Invoke(this, EventArgs.Empty);
        }

        private void OnUploadBlobsFailed()
        {
            UploadBlobsFailed?.Invoke(this, EventArgs.Empty);
        }

        private void OnDownloadBlobsSuccessful()
        {
            DownloadBlobsSuccessful?.Invoke(this, EventArgs.Empty);
        }

        private void OnDownloadBlobsFailed()
        {
            DownloadBlobsFailed?.Invoke(this, EventArgs.Empty);
        }

    }
}
