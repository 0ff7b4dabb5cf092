/*
 * Synchronizes blob files between a local folder and blob storage, handing database queries,
 * storage calls, folder handling and the shared "Blobs" log to a BlobSynchronizationCore that the
 * constructor builds. On the download path, the caller takes the wanted names from
 * GetBlobsForDownload and passes them to DownloadBlobsAsync. That method deletes local files not
 * in the set, fetches each missing blob into a temp folder, copies it into place and raises
 * BlobDownloaded once per attempt. On the upload path, UploadBlobsAsync reads the upload queue
 * table, drops entries that are unreferenced or already in UploadedBlobs, uploads the rest and
 * dequeues each one. Exceptional blob names count as present in the database and are never
 * downloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.Database;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Implementations.Logging;

namespace DalleZo.BlobSynchronization.Core
{
    public class BlobSynchronization
    {
        /// <summary>
        /// One core instance serves both paths, so the storage session data it keeps from
        /// SetBlobStorageServiceDataAsync is replaced whenever either path requests new
        /// permissions.
        /// </summary>
        private readonly BlobSynchronizationCore _blobSynchronizationCore;
        private readonly IDbConnectionFactory _dbConnectionFactory;
        /// <summary>
        /// Names added to every database name set, so local copies of them are never pruned, queued
        /// ones are not dropped as orphans, and they are excluded from download; a null constructor
        /// argument becomes an empty set.
        /// </summary>
        private readonly HashSet<string> _exceptionalBlobList;

        /// <summary>
        /// Created on first use by whichever of the three private log helpers runs first, then
        /// reused; it writes to the "BlobSynchronization" log, separate from the core's "Blobs"
        /// log.
        /// </summary>
        private Logger _logger;

        public BlobSynchronization(IDbConnectionFactory dbConnectionFactory, IBlobStorageUrlProvider blobStorageUrlProvider , IBlobStorageService blobStorageService, IFolder workingFolder, string[] exceptionalBlobList = null)
        {
            _blobSynchronizationCore = new BlobSynchronizationCore(blobStorageUrlProvider, blobStorageService, workingFolder);
            _dbConnectionFactory = dbConnectionFactory;
            _exceptionalBlobList = exceptionalBlobList == null ? new HashSet<string>() : new HashSet<string>(exceptionalBlobList);
        }

        /// <summary>
        /// Raised after every attempted blob, successful or failed, with a running count and the
        /// total; for five blobs with two failures the handler still sees 1/5 through 5/5.
        /// </summary>
        public event EventHandler<BlobDownloadedEventHandler> BlobDownloaded;

        /// <summary>
        /// Opens a connection, applies the key if one is given, and returns database names merged
        /// with the exceptional names; the result is meant as the blobsForDownload argument of
        /// DownloadBlobsAsync.
        /// </summary>
        public HashSet<string> GetBlobsForDownload(string connectionString, string key)
        {
            using (var dbConnection = _dbConnectionFactory.Create(connectionString))
            {
                dbConnection.Open();

                if(!String.IsNullOrWhiteSpace(key))
                {
                    // The key is applied before any query runs; a null or whitespace key skips
                    // this step.
                    dbConnection.Key(key);
                }
                return _blobSynchronizationCore.GetAllBlobNamesFromDatabase(dbConnection, _exceptionalBlobList);
            }
        }

        /// <summary>
        /// Failed blobs do not stop the loop; once all have been attempted, a
        /// DownloadingBlobException carrying their names is thrown. On cancellation the progress so
        /// far is logged and the exception is rethrown.
        /// </summary>
        public async Task DownloadBlobsAsync(IFolder folderWithBlobs, Guid sessionId, HashSet<string> blobsForDownload, string baseUrl, NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken, bool debugMode)
        {
            await LogNoticeAsync("DownloadBlobsAsync started.");

            await _blobSynchronizationCore.LogAsync("Blob download synchronization start.").ConfigureAwait(false);
            // Reuses SyncBlobs/Temp under the working folder if it already exists.
            var tempFolder = await _blobSynchronizationCore.CreateTempFolderAsync().ConfigureAwait(false);
            // Declared outside the try so the cancellation handler can tell whether the download
            // list was built; it stays null if cancellation happens during pruning.
            List<string> blobsToDownload = null;
            int successDownloadedBlobs = 0;

            try
            {
                // Maps each top-level file name in the folder to its full path.
                Dictionary<string, string> blobsFromDisk = _blobSynchronizationCore.GetAllBlobsFromDisk(folderWithBlobs);

                // Pruning runs on the thread pool and deletes any local file whose name is not
                // wanted; cancelling partway leaves the earlier deletions in place.
                await Task.Run(() =>
                {
                    foreach (var blobInfo in blobsFromDisk)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (!blobsForDownload.Contains(blobInfo.Key))
                        {
                            System.IO.File.Delete(blobInfo.Value);
                        }
                    }
                }, cancellationToken);

                // Read-permission ("r") storage data is fetched only when the wanted set is
                // non-empty, even if every wanted blob is already on disk.
                if(blobsForDownload.Any())
                {
                    await _blobSynchronizationCore.SetBlobStorageServiceDataAsync(baseUrl, "r", networkCommunicationParams, sessionId, cancellationToken).ConfigureAwait(false);
                }

                var failedBlobs = new List<string>();

                // Example: wanted {a,b,c}, disk {a,x}, exceptional {c}; x was deleted above, a is
                // already present, c is excluded, so only b is downloaded.
                blobsToDownload = blobsForDownload.Where(x => !blobsFromDisk.ContainsKey(x) && !_exceptionalBlobList.Contains(x)).ToList();
                var blobsToDownloadCount = blobsToDownload.Count;
                var downloadedBlobs = 0;

                foreach (var blobToDownload in blobsToDownload)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var blobToDownloadCopy = blobToDownload;
                    IFile tmpFile = null;
                    Exception exception = null;

                    try
                    {
                        // The download goes to a temp file named after the blob (overwriting any
                        // leftover), so the target folder only receives the blob once the transfer
                        // has finished.
                        tmpFile = await tempFolder.CreateFileAsync(blobToDownloadCopy, true, cancellationToken).ConfigureAwait(false);
                        await _blobSynchronizationCore.DownloadBlobAsync(tmpFile, sessionId, cancellationToken, LogWarningAsync).ConfigureAwait(false);
                        await tmpFile.CopyAsync(folderWithBlobs, blobToDownload, true, cancellationToken).ConfigureAwait(false);

                        downloadedBlobs++;
                        successDownloadedBlobs++;

                        OnBlobDownloaded(new BlobDownloadedEventHandler(downloadedBlobs, blobsToDownloadCount));
                    }
                    catch (Exception exc)
                    {
                        // The failure is recorded and the counter still advances, so progress
                        // events always reach the total.
                        failedBlobs.Add(blobToDownload);

                        exception = exc;

                        downloadedBlobs++;
                        OnBlobDownloaded(new BlobDownloadedEventHandler(downloadedBlobs, blobsToDownloadCount));
                    }

                    // Runs after both outcomes, so the temp copy is removed whether the copy
                    // succeeded or not.
                    if(tmpFile != null)
                    {
                        await tmpFile.DeleteAsync(cancellationToken).ConfigureAwait(false);
                    }

                    if(exception != null)
                    {
                        // Full exception text and blob name go to the BlobSynchronization log, not
                        // the Blobs log.
                        await LogExceptionAsync(exception, blobToDownload).ConfigureAwait(false);
                    }

                    tmpFile = null;
                    exception = null;
                }
                await _blobSynchronizationCore.LogAsync("Succesfully downloaded: {0}/{1}", successDownloadedBlobs, blobsToDownload.Count).ConfigureAwait(false);

                await LogNoticeAsync("DownloadBlobsAsync finished.");

                // The end line is written here because the general catch below deliberately skips
                // it for DownloadingBlobException.
                if (failedBlobs.Any())
                {
                    await _blobSynchronizationCore.LogAsync("Not downloaded:").ConfigureAwait(false);
                    foreach (var failedBlob in failedBlobs)
                    {
                        await _blobSynchronizationCore.LogAsync(failedBlob).ConfigureAwait(false);
                    }
                    await _blobSynchronizationCore.LogAsync("Blob download synchronization end.").ConfigureAwait(false);
                    throw new DownloadingBlobException(failedBlobs);
                }
                await _blobSynchronizationCore.LogAsync("Blob download synchronization end.").ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // The count is logged only if the download list was built before cancellation.
                if(blobsToDownload != null)
                {
                    await _blobSynchronizationCore.LogAsync("Succesfully downloaded: {0}/{1}", successDownloadedBlobs, blobsToDownload.Count).ConfigureAwait(false);
                }
                await _blobSynchronizationCore.LogAsync("Blob download synchronization end. (cancelled)").ConfigureAwait(false);
                throw;
            }
            catch (Exception e)
            {
                // DownloadingBlobException has already logged its failures and end line, so this
                // prevents a second end line.
                if (!(e is DownloadingBlobException))
                {
                    await _blobSynchronizationCore.LogAsync("Blob download synchronization end. (unknown error)").ConfigureAwait(false);
                }
                throw;
            }
        }
        
        /// <summary>
        /// Missing queued files either abort with an exception or, when continueIfFileNotExist is
        /// true, are logged as warnings and skipped. The working folders are cleaned up only after
        /// a full success.
        /// </summary>
        public async Task UploadBlobsAsync(IFolder folderWithBlobs, Guid sessionId, string connectionString, string key, string baseUrl, NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken, bool continueIfFileNotExist = false)
        {
            var blobsToUpload = new List<IFile>();
            var uploadedBlobs = 0;
            await _blobSynchronizationCore.LogAsync("Blob upload synchronization start.").ConfigureAwait(false);
            await LogNoticeAsync("UploadBlobsAsync started.");

            // Gets or creates SyncBlobs under the working folder.
            var syncBlobFolder = await _blobSynchronizationCore.GetSyncBlobFolder().ConfigureAwait(false);

            using (var dbConnection = _dbConnectionFactory.Create(connectionString))
            {
                dbConnection.Open();

                if (!String.IsNullOrWhiteSpace(key))
                {
                    dbConnection.Key(key);
                }

                // Any queued file whose name is outside this set is treated as orphaned and
                // removed below.
                HashSet<string> blobNamesInDb = _blobSynchronizationCore.GetAllBlobNamesFromDatabase(dbConnection, _exceptionalBlobList);

                // Only files named in the Upload_Blob table and present in the folder are
                // returned, keyed by file name.
                Dictionary<string, IFile> blobsFromDisk = await _blobSynchronizationCore.GetUploadBlobsFromDiskAsync(folderWithBlobs, dbConnection, continueIfFileNotExist, LogWarningAsync).ConfigureAwait(false);

                // Files in SyncBlobs/UploadedBlobs, keyed by name; they are treated as already
                // uploaded.
                Dictionary<string, IFile> uploadedBlobsOnBackground = await _blobSynchronizationCore.GetUploadBlobsOnBackgroundAsync(syncBlobFolder).ConfigureAwait(false);

                try
                {
                    // Write-permission ("w") storage data is fetched only when something is
                    // queued.
                    if (blobsFromDisk.Values.Any())
                    {
                        await _blobSynchronizationCore.SetBlobStorageServiceDataAsync(baseUrl, "w", networkCommunicationParams, sessionId, cancellationToken).ConfigureAwait(false);
                    }

                    foreach (var blobFromDisk in blobsFromDisk.Values)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Example: queued {a,b,c}, database {a,b}, UploadedBlobs {b}. c is deleted
                        // and dequeued. The UploadedBlobs copy of b is deleted and b is dequeued.
                        // Only a is uploaded.
                        if (!blobNamesInDb.Contains(blobFromDisk.Name))
                        {
                            await blobFromDisk.DeleteAsync(cancellationToken).ConfigureAwait(false);
                            _blobSynchronizationCore.RemoveBlobFromUploadTable(blobFromDisk.Name, dbConnection);
                        }
                        else
                        {
                            if (uploadedBlobsOnBackground.ContainsKey(blobFromDisk.Name))
                            {
                                await uploadedBlobsOnBackground[blobFromDisk.Name].DeleteAsync(cancellationToken).ConfigureAwait(false);
                                _blobSynchronizationCore.RemoveBlobFromUploadTable(blobFromDisk.Name, dbConnection);
                            }
                            else
                            {
                                blobsToUpload.Add(blobFromDisk);
                            }
                        }
                    }

                    // Uploads run one at a time, and each blob is dequeued right after its upload,
                    // so a later failure leaves only unsent blobs in the table.
                    foreach (var blobFromDisk in blobsToUpload)
                    {
                        await _blobSynchronizationCore.UploadBlobAsync(blobFromDisk, sessionId, cancellationToken, LogWarningAsync).ConfigureAwait(false);
                        uploadedBlobs++;
                        _blobSynchronizationCore.RemoveBlobFromUploadTable(blobFromDisk.Name, dbConnection);
                    }
                }
                catch (Exception e)
                {
                    // Because uploads run in order, every index from uploadedBlobs onward is an
                    // unsent blob.
                    await _blobSynchronizationCore.LogAsync("Succesfully uploaded: {0}/{1}", uploadedBlobs, blobsToUpload.Count).ConfigureAwait(false);
                    if (uploadedBlobs < blobsToUpload.Count)
                    {
                        await _blobSynchronizationCore.LogAsync("Not sent:").ConfigureAwait(false);
                        for (var i = uploadedBlobs; i < blobsToUpload.Count; i++)
                        {
                            await _blobSynchronizationCore.LogAsync(blobsToUpload[i].Name).ConfigureAwait(false);
                        }
                    }
                    // A network exception with no HTTP status code is reported as a connection
                    // problem; an exception with a status falls through to the generic messages.
                    if (e is DalleZo.Core.Implementations.NetworkCommunication.NetworkCommunicationException httpException && !httpException.HttpStatusCode.HasValue)
                    {
                        await _blobSynchronizationCore.LogAsync("Blob upload synchronization end. (interrupted - connection problem)").ConfigureAwait(false);
                    }
                    else
                    {
                        if (e is OperationCanceledException)
                        {
                            await _blobSynchronizationCore.LogAsync("Blob upload synchronization end. (cancelled)").ConfigureAwait(false);
                        }
                        else
                        {
                            await _blobSynchronizationCore.LogAsync("Blob upload synchronization end. (interrupted - unknown error)").ConfigureAwait(false);
                        }
                    }

                    throw;
                }
            }
            await _blobSynchronizationCore.LogAsync("Succesfully uploaded: {0}/{1}", uploadedBlobs, blobsToUpload.Count).ConfigureAwait(false);
            await _blobSynchronizationCore.LogAsync("Blob upload synchronization end.").ConfigureAwait(false);

            // Both working subfolders are removed only after a successful run, since every queued
            // blob has been handled by this point.
            var uploadedBlobsFolder = await syncBlobFolder.TryGetFolderAsync("UploadedBlobs", cancellationToken).ConfigureAwait(false);
            if (uploadedBlobsFolder != null)
            {
                await uploadedBlobsFolder.DeleteAsync(cancellationToken).ConfigureAwait(false);
            }

            var uploadBlobsFolder = await syncBlobFolder.TryGetFolderAsync("UploadBlobs", cancellationToken).ConfigureAwait(false);
            if (uploadBlobsFolder != null)
            {
                await uploadBlobsFolder.DeleteAsync(cancellationToken).ConfigureAwait(false);
            }

            await LogNoticeAsync("UploadBlobsAsync finished.");
        }

        /// <summary>
        /// Returns SyncBlobs/BlobLogs and creates it if missing.
        /// </summary>
        public async Task<IFolder> GetLogFolderAsync()
        {
            return await _blobSynchronizationCore.GetLogFolderAsync();
        }

        /// <summary>
        /// The null-conditional call skips raising when there are no subscribers.
        /// </summary>
        protected virtual void OnBlobDownloaded(BlobDownloadedEventHandler e)
        {
            BlobDownloaded?.Invoke(this, e);
        }

        /// <summary>
        /// Logs at notice level, so exception entries are mixed with start and finish notices.
        /// </summary>
        private async Task LogExceptionAsync(Exception exception, string blobName)
        {
            if (_logger == null)
            {
                _logger = await _blobSynchronizationCore.CreateLoggerAsync("BlobSynchronization").ConfigureAwait(false);
            }

            await _logger.LogNoticeAsync("Exception: " + exception + Environment.NewLine + "Filename: " + blobName).ConfigureAwait(false);
        }

        private async Task LogWarningAsync(string message)
        {
            if (_logger == null)
            {
                _logger = await _blobSynchronizationCore.CreateLoggerAsync("BlobSynchronization").ConfigureAwait(false);
            }

            await _logger.LogWarningAsync(message).ConfigureAwait(false);
        }
        
        private async Task LogNoticeAsync(string message)
        {
            if (_logger == null)
            {
                _logger = await _blobSynchronizationCore.CreateLoggerAsync("BlobSynchronization").ConfigureAwait(false);
            }

            await _logger.LogNoticeAsync(message).ConfigureAwait(false);
        }
    }
}
