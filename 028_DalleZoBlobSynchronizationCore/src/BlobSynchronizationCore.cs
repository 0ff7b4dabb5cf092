/*
 * Supports BlobSynchronization with SQL against the StorageFileNames and Upload_Blob tables, a
 * folder layout under the working folder (SyncBlobs with Temp and BlobLogs), storage transfers and
 * the "Blobs" log. SetBlobStorageServiceDataAsync must run before DownloadBlobAsync or
 * UploadBlobAsync, because both pass the stored base URL, network parameters and connection result
 * to the storage service. A transfer that fails with HTTP 403 triggers one refresh of that data
 * and a single retry. The "Blobs" logger is static, so every instance shares it, and it is
 * recreated when the working folder path changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using DalleZo.Core.Interfaces.Database;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Implementations.Logging;
using DalleZo.StorageManager.Contract;
using IDbConnection = DalleZo.Core.Interfaces.Database.IDbConnection;
using DalleZo.Core.Implementations.NetworkCommunication;

namespace DalleZo.BlobSynchronization.Core
{
    internal class BlobSynchronizationCore
    {
        private const string SelectAllBlobNamesStatement = "select StorageFilename from StorageFileNames";
        private const string SelectBlobNamesForUploadStatement = "select BT_StorageFileName from Upload_Blob";
        private const string DeleteBlobForUploadStatement = "delete from Upload_Blob where BT_StorageFileName = @storageFileName";

        private readonly IBlobStorageUrlProvider _blobStorageUrlProvider;
        private readonly IBlobStorageService _blobStorageService;
        private readonly IFolder _workingFolder;

        /// <summary>
        /// Static and shared across instances; _workingFolderPath records which working folder the
        /// logger was created for.
        /// </summary>
        private static Logger _logger;
        private static string _workingFolderPath;

        /// <summary>
        /// Set by SetBlobStorageServiceDataAsync and read by the transfer lambdas when they run; a
        /// retry refresh replaces it for all later transfers too.
        /// </summary>
        private StorageConnectionResult _blobStorageServiceData;
        private NetworkCommunicationParams _networkCommunicationParams;
        private string _baseUrl;

        internal BlobSynchronizationCore(IBlobStorageUrlProvider blobStorageUrlProvider, IBlobStorageService blobStorageService, IFolder workingFolder)
        {
            _blobStorageUrlProvider = blobStorageUrlProvider;
            _blobStorageService = blobStorageService;
            _workingFolder = workingFolder;
        }

        /// <summary>
        /// Returns database names plus the exceptional names; duplicates collapse in the set.
        /// </summary>
        internal HashSet<string> GetAllBlobNamesFromDatabase(IDbConnection dbConnection, HashSet<string> exceptionalBlobList )
        {
            var tempSet = new HashSet<string>();

            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = SelectAllBlobNamesStatement;

                using (IDbDataReader reader = dbCommand.ExecuteQuery())
                {
                    while (reader.Read())
                    {
                        var blobName = reader.GetText(0);

                        tempSet.Add(blobName);
                    }
                }
            }

            foreach (string blob in exceptionalBlobList)
            {
                tempSet.Add(blob);
            }

            return tempSet;
        }

        /// <summary>
        /// Uses a parameterized delete keyed on the storage file name, so every row with that name
        /// is removed.
        /// </summary>
        internal void RemoveBlobFromUploadTable(string blobName, IDbConnection dbConnection)
        {
            using (var command = dbConnection.CreateCommand())
            {
                command.CommandText = DeleteBlobForUploadStatement;

                var parameter = command.Parameters.CreateTextParameter("storageFileName", blobName);
                command.Parameters.Add(parameter);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// permissionString ("r" or "w") and the resource type "Blob" are passed straight to the
        /// URL provider; the base URL and parameters are kept for retries.
        /// </summary>
        internal async Task SetBlobStorageServiceDataAsync(string baseUrl, string permissionString, NetworkCommunicationParams networkCommunicationParams, Guid sessionId, CancellationToken cancellationToken)
        {
            _networkCommunicationParams = networkCommunicationParams;
            _baseUrl = baseUrl;
            _blobStorageServiceData = await _blobStorageUrlProvider.GetBlobStorageServiceUrlAsync(sessionId, _baseUrl, _networkCommunicationParams, cancellationToken, permissionString, "Blob").ConfigureAwait(false);
        }

        internal async Task DownloadBlobAsync(IFile file, Guid sessionId, CancellationToken cancellationToken, Func<string,Task> logAction)
        {
            // The lambda reads the fields when it is invoked, so the retry after a refresh uses
            // the new connection data.
            await RepeatWhenStorageServiceSessionExpiredAsync("r",() => _blobStorageService.DownloadBlobAsync(file, _baseUrl, _blobStorageServiceData, _networkCommunicationParams, cancellationToken), sessionId, cancellationToken, logAction).ConfigureAwait(false);
        }

        internal async Task UploadBlobAsync(IFile file, Guid sessionId, CancellationToken cancellationToken, Func<string, Task> logAction)
        {
            await RepeatWhenStorageServiceSessionExpiredAsync("w",() => _blobStorageService.UploadBlobAsync(file, _baseUrl, _blobStorageServiceData, _networkCommunicationParams, cancellationToken), sessionId, cancellationToken, logAction).ConfigureAwait(false);
        }

        /// <summary>
        /// Directory.GetFiles without options lists top-level files only; file names within one
        /// directory are unique, so ToDictionary cannot hit duplicate keys.
        /// </summary>
        internal Dictionary<string, string> GetAllBlobsFromDisk(IFolder folderWithBlobs)
        {
            var filenames = Directory.GetFiles(folderWithBlobs.Path);
            return filenames.ToDictionary(Path.GetFileName);
        }

        /// <summary>
        /// Looks up each queued name in the folder; a missing file either throws or is reported
        /// through logMissingUploadFileAction and skipped.
        /// </summary>
        internal async Task<Dictionary<string, IFile>> GetUploadBlobsFromDiskAsync(IFolder folderWithBlobs, IDbConnection dbConnection, bool continueIfFileNotExist, Func<string, Task> logMissingUploadFileAction)
        {
            var uploadBlobNames = GetBlobNamesForUpload(dbConnection);

            var blobsFromDisk = new Dictionary<string, IFile>();

            foreach (var uploadBlobName in uploadBlobNames)
            {
                var uploadBlob = await folderWithBlobs.TryGetFileAsync(uploadBlobName).ConfigureAwait(false);

                if(uploadBlob == null)
                {
                    if (!continueIfFileNotExist)
                        throw new Exception($"Missing file {uploadBlobName} in upload folder!");
                    else
                        await logMissingUploadFileAction.Invoke($"Missing file {uploadBlobName} in upload folder!");
                }

                if (uploadBlob != null)
                {
                    // Keyed by IFile.Name; if two queue rows resolve to the same name, Add throws.
                    blobsFromDisk.Add(uploadBlob.Name, uploadBlob);
                }
            }

            return blobsFromDisk;
        }

        internal async Task<Dictionary<string, IFile>> GetUploadBlobsOnBackgroundAsync(IFolder syncBlobFolder)
        {
            var uploadedBlobs = new Dictionary<string, IFile>();

            // A missing UploadedBlobs folder yields an empty dictionary.
            var uploadedBlobsFolder = await syncBlobFolder.TryGetFolderAsync("UploadedBlobs").ConfigureAwait(false);

            if (uploadedBlobsFolder != null)
            {
                var uploadedBlobFiles = await uploadedBlobsFolder.GetFilesAsync().ConfigureAwait(false);

                foreach (var uploadedBlob in uploadedBlobFiles)
                {
                    uploadedBlobs.Add(uploadedBlob.Name, uploadedBlob);
                }
            }
            return uploadedBlobs;
        }

        /// <summary>
        /// Gets SyncBlobs under the working folder or creates it.
        /// </summary>
        internal async Task<IFolder> GetSyncBlobFolder()
        {
            var folder = await _workingFolder.TryGetFolderAsync("SyncBlobs").ConfigureAwait(false);

            if (folder == null)
            {
                folder = await _workingFolder.CreateFolderAsync("SyncBlobs").ConfigureAwait(false);
            }
            return folder;
        }


        #region Temp folder
        /// <summary>
        /// Gets or creates SyncBlobs/Temp; an existing folder is reused with its contents.
        /// </summary>
        internal async Task<IFolder> CreateTempFolderAsync()
        {
            var syncBlobFolder = await GetSyncBlobFolder().ConfigureAwait(false);

            var tempFolder = await syncBlobFolder.TryGetFolderAsync("Temp").ConfigureAwait(false);

            if (tempFolder == null)
            {
                tempFolder = await syncBlobFolder.CreateFolderAsync("Temp").ConfigureAwait(false);
            }

            return tempFolder;
        }
        #endregion

        #region Log file

        internal async Task<Logger> CreateLoggerAsync(string logFileName)
        {
            return new Logger(await GetLogFolderAsync(), logFileName);
        }

        internal async Task<IFolder> GetLogFolderAsync()
        {
            var syncBlobFolder = await GetSyncBlobFolder().ConfigureAwait(false);

            var logFolder = await syncBlobFolder.TryGetFolderAsync("BlobLogs").ConfigureAwait(false);

            if (logFolder == null)
            {
                logFolder = await syncBlobFolder.CreateFolderAsync("BlobLogs").ConfigureAwait(false);
            }

            return logFolder;
        }

        /// <summary>
        /// If the working folder path differs from the one the shared logger was made for, the
        /// logger is disposed and rebuilt under the new folder.
        /// </summary>
        internal async Task LogAsync(string message, params object[] args)
        {
            if (_logger != null && _workingFolderPath != _workingFolder.Path)
            {
                _logger.Dispose();
                _logger = null;
            }

            if (_logger == null)
            {
                _workingFolderPath = _workingFolder.Path;
                _logger = await CreateLoggerAsync("Blobs").ConfigureAwait(false);
            }

            await _logger.LogNoticeAsync(message, args).ConfigureAwait(false);
        }

        #endregion

        /// <summary>
        /// Returns queued names in reader order and keeps duplicates.
        /// </summary>
        private IEnumerable<string> GetBlobNamesForUpload(IDbConnection dbConnection)
        {
            var tempSet = new List<string>();

            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = SelectBlobNamesForUploadStatement;

                using (IDbDataReader reader = dbCommand.ExecuteQuery())
                {
                    while (reader.Read())
                    {
                        var blobName = reader.GetText(0);

                        tempSet.Add(blobName);
                    }
                }
            }
            return tempSet;
        }

        /// <summary>
        /// Other exception types propagate immediately. A NetworkCommunicationException is logged,
        /// and it is rethrown unless it is a 403. A 403 refreshes the storage data with the same
        /// permission and calls the function once more, and a second failure propagates without
        /// being caught.
        /// </summary>
        private async Task RepeatWhenStorageServiceSessionExpiredAsync(string permissionString, Func<Task> blobStorageServiceFunc, Guid sessionId, CancellationToken cancellationToken, Func<string, Task> logAction)
        {
            var storageServiceSessionExpired = false;
            NetworkCommunicationException exception = null;
            try
            {
                await blobStorageServiceFunc().ConfigureAwait(false);
            }
            catch (NetworkCommunicationException ex)
            {
                exception = ex;
                storageServiceSessionExpired = IsStorageServiceSessionExpired(exception);
            }

            if (exception != null)
            {
                await logAction($"RepeatWhenStorageServiceSessionExpiredAsync sessionId: {sessionId}, storageServiceSessionExpired: {storageServiceSessionExpired}, NetworkCommunicationException: {exception}").ConfigureAwait(false);
                if (!storageServiceSessionExpired)
                    throw exception;
            }

            if (storageServiceSessionExpired)
            {
                await logAction($"RepeatWhenStorageServiceSessionExpiredAsync storageServiceSessionExpired sessionId: {sessionId}, _baseUrl: {_baseUrl}, permissionString: {permissionString}").ConfigureAwait(false);
                await SetBlobStorageServiceDataAsync(_baseUrl, permissionString, _networkCommunicationParams, sessionId, cancellationToken).ConfigureAwait(false);
                await blobStorageServiceFunc().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// True only for HTTP 403; an exception with no status code, such as a connection failure,
        /// returns false.
        /// </summary>
        private bool IsStorageServiceSessionExpired(NetworkCommunicationException exception)
        {
            var httpStatus = exception.HttpStatusCode;
            return httpStatus.HasValue && (int)httpStatus == (int)HttpStatusCode.Forbidden;
        }
    }
}
