/*
 * Uploads monitoring-import blobs to blob storage, using connection data for the "OCR" object type
 * from IBlobStorageUrlProvider. The write-permission connection data is fetched on the first
 * upload, cached in _blobStorageServiceData and reused by later uploads. Each upload runs through
 * a retry wrapper. A NetworkCommunicationException with HTTP 403 counts as an expired storage
 * session: new connection data is fetched and the upload is tried once more. Other network errors
 * are logged and rethrown. Read-permission container data is fetched on every request and never
 * cached.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.StorageManager.Contract;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    internal class ImportMonitoringBlobUploader : IImportMonitoringBlobUploader
    {
        private readonly IBlobStorageUrlProvider _blobStorageUrlProvider;
        private readonly IBlobStorageService _blobStorageService;
        private readonly string _baseUrl;
        private readonly NetworkCommunicationParams _networkCommunicationParams;
        /// <summary>
        /// Null until the first upload; replaced whenever a 403 shows the storage session has
        /// expired.
        /// </summary>
        private StorageConnectionResult _blobStorageServiceData;
        private const string ObjectTypeMonitoringImport = "OCR";

        internal ImportMonitoringBlobUploader(IBlobStorageUrlProvider blobStorageUrlProvider, IBlobStorageService blobStorageService, string baseUrl, NetworkCommunicationParams networkCommunicationParams) 
        {
            _blobStorageUrlProvider = blobStorageUrlProvider;
            _blobStorageService = blobStorageService;
            _baseUrl = baseUrl;
            _networkCommunicationParams = networkCommunicationParams;
        } 
        
        /// <summary>
        /// Blobs are uploaded one by one in list order. Cancellation is checked before each blob,
        /// and the optional callback runs only after that blob's upload has succeeded. If an upload
        /// or a callback throws, the remaining blobs are not processed.
        /// </summary>
        public async Task UploadAsync<T>(List<T> importBlobs, System.Guid userSessionId, CancellationToken cancellationToken, System.Func<T, Task> actionAfterBlobUpload = null) where T : IMonitoringImportBlob
        {
            await SetBlobStorageServiceDataIfNeededAsync("w", userSessionId, cancellationToken);

            foreach (var importBlob in importBlobs)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var file = await importBlob.GetFileAsync();

                // The lambda reads _blobStorageServiceData each time it is invoked, so a retry
                // after a refresh uses the new connection data rather than the expired one.
                await RepeatWhenStorageServiceSessionExpiredAsync("w", userSessionId, () =>
                {
                    return _blobStorageService.UploadBlobAsync(file, importBlob.FileName, _baseUrl, _blobStorageServiceData, _networkCommunicationParams, cancellationToken);
                }, cancellationToken).ConfigureAwait(false);
                
                if (actionAfterBlobUpload != null)
                {
                    await actionAfterBlobUpload(importBlob);
                }
            }
        }

        public async Task<StorageConnectionResult> GetImportPhotoContainerDataAsync(System.Guid userSessionId, CancellationToken cancellationToken)
        {
            // Asks for read permission "r" and returns the result directly; the cached
            // write-permission data is not used or changed.
            return await _blobStorageUrlProvider.GetBlobStorageServiceUrlAsync(userSessionId, _baseUrl, _networkCommunicationParams, cancellationToken, "r", ObjectTypeMonitoringImport);
        }

        private async Task RepeatWhenStorageServiceSessionExpiredAsync(string permissionString, System.Guid userSessionId, System.Func<Task> blobStorageServiceFunc, CancellationToken cancellationToken)
        {
            bool storageServiceSessionExpired = false;
            NetworkCommunicationException exception = null;

            try
            {
                await blobStorageServiceFunc().ConfigureAwait(false);
            }
            catch (NetworkCommunicationException ex)
            {
                exception = ex;
                // Only status 403 counts as an expired session; any other status code keeps the
                // flag false.
                storageServiceSessionExpired = IsStorageServiceSessionExpired(exception);
            }

            if (exception != null)
            {
                await ApplicationSessionContext.Instance.Logger.LogWarningAsync($"MonitoringImportPhoto RepeatWhenStorageServiceSessionExpiredAsync sessionId: {userSessionId}, storageServiceSessionExpired: {storageServiceSessionExpired.ToString()}, NetworkCommunicationException: {exception}").ConfigureAwait(false);

                // Every network failure is logged, but only a non-expired failure is rethrown
                // here; an expired session falls through to the refresh below.
                if (!storageServiceSessionExpired)
                {
                    throw exception;
                }
            }

            if (storageServiceSessionExpired)
            {
                await ApplicationSessionContext.Instance.Logger.LogWarningAsync($"MonitoringImportPhoto RepeatWhenStorageServiceSessionExpiredAsync storageServiceSessionExpired sessionId: {userSessionId}, _baseUrl: {_baseUrl}, permissionString: {permissionString}").ConfigureAwait(false);

                await SetBlobStorageServiceDataAsync(permissionString, userSessionId, cancellationToken).ConfigureAwait(false);
                // There is a single retry and it is not wrapped again: any failure here, including
                // a second 403, goes straight to the caller.
                await blobStorageServiceFunc().ConfigureAwait(false);
            }
        }

        private async Task SetBlobStorageServiceDataIfNeededAsync(string permissionString, System.Guid userSessionId, CancellationToken cancellationToken)
        {
            if (_blobStorageServiceData == null)
            {
                await SetBlobStorageServiceDataAsync(permissionString, userSessionId, cancellationToken);
            }
        }

        private async Task SetBlobStorageServiceDataAsync(string permissionString, System.Guid userSessionId, CancellationToken cancellationToken)
        {
            _blobStorageServiceData = await _blobStorageUrlProvider.GetBlobStorageServiceUrlAsync(userSessionId, _baseUrl, _networkCommunicationParams, cancellationToken, permissionString, ObjectTypeMonitoringImport);
        }

        /// <summary>
        /// 403 Forbidden is the only status code treated as a sign of expired storage access.
        /// </summary>
        private bool IsStorageServiceSessionExpired(NetworkCommunicationException exception) => exception.HttpStatusCode == 403;
    }
}
