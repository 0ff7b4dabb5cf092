/*
 * Uploads a list of photos to blob storage one at a time. Before the loop it asks the URL provider
 * for connection data with "w" permission and keeps it in a field that every upload call reads.
 * Each upload goes through a wrapper: when the storage service answers 403 Forbidden, the wrapper
 * fetches fresh connection data and repeats that upload once. A failure on one photo is logged and
 * handed to the after-upload callback, and the loop moves on to the next photo. Any exception that
 * reaches the outer level is only logged, and both callbacks may be null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.StorageManager.Contract;

namespace DalleZo.BlobSynchronization.Core
{
    public class BlobDir
    {
        private readonly IBlobStorageUrlProvider _blobStorageUrlProvider;
        private readonly IBlobStorageService _blobStorageService;
        private readonly string _baseUrl;
        private readonly Guid _userSessionId;
        private readonly NetworkCommunicationParams _networkCommunicationParams;
        /// <summary>
        /// Replaced by SetBlobStorageServiceDataAsync. The upload lambda reads this field each time
        /// it runs, so a retry after a refresh uses the new connection data.
        /// </summary>
        private StorageConnectionResult _blobStorageServiceData;

        public BlobDir(
            IBlobStorageUrlProvider blobStorageUrlProvider,
            IBlobStorageService blobStorageService,
            string baseUrl,
            Guid userSessionId,
            NetworkCommunicationParams networkCommunicationParams)
        {
            _blobStorageUrlProvider = blobStorageUrlProvider;
            _blobStorageService = blobStorageService;
            _baseUrl = baseUrl;
            _userSessionId = userSessionId;
            _networkCommunicationParams = networkCommunicationParams;
        }

        public async Task UploadBlobsAsync(
            List<BlobDirPhoto> photos, 
            Func<BlobDirPhoto, Exception, Task> actionAfterPhotoUpload, 
            Func<string, Task> actionLogWarning,
            CancellationToken cancellationToken)
        {
            try
            {
                // This must run before the loop, because every upload lambda reads the field it
                // sets. If it fails, the outer catch logs the error and no photo is attempted.
                await SetBlobStorageServiceDataAsync("w", cancellationToken);

                foreach (var photo in photos)
                {
                    Exception exception = null;

                    // Any exception from the upload or the retry wrapper is caught here, whether
                    // the 403 retry also failed or some other error occurred. That keeps one bad
                    // photo from ending the run.
                    try
                    {
                        await RepeatWhenStorageServiceSessionExpiredAsync(
                            "w",
                            () => _blobStorageService.UploadBlobAsync(photo.File, photo.FileName, _baseUrl,
                                _blobStorageServiceData, _networkCommunicationParams, cancellationToken),
                            cancellationToken, actionLogWarning).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        if (actionLogWarning != null)
                            await actionLogWarning($"DIR UploadBlobsAsync File : {photo.FileName},  Exception : {exception}");
                    }

                    // The callback gets null after a successful upload and the caught exception
                    // after a failed one. If the callback itself throws, control goes to the outer
                    // catch and the remaining photos are skipped.
                    if (actionAfterPhotoUpload != null)
                        await actionAfterPhotoUpload(photo, exception);

                    exception = null;
                }
            }
            catch (Exception ex)
            {
                if (actionLogWarning != null)
                    await actionLogWarning($"DIR UploadBlobsAsync Exception : {ex}");
            }
        }

        /// <summary>
        /// Runs the call once. Only a NetworkCommunicationException is examined; other exceptions
        /// pass straight through. For a 403, it logs, refreshes the connection data and calls again
        /// exactly once, and any failure of that second call propagates. For any other status it
        /// logs and rethrows.
        /// </summary>
        private async Task RepeatWhenStorageServiceSessionExpiredAsync(string permissionString, Func<Task> blobStorageServiceFunc,
            CancellationToken cancellationToken, Func<string, Task> actionLogWarning)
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
                storageServiceSessionExpired = IsStorageServiceSessionExpired(exception);
            }

            if (exception != null)
            {
                if (actionLogWarning != null)
                    await actionLogWarning($"DIR RepeatWhenStorageServiceSessionExpiredAsync sessionId: {_userSessionId}, storageServiceSessionExpired: {storageServiceSessionExpired}, NetworkCommunicationException: {exception}").ConfigureAwait(false);

                // Any status other than 403, including no status at all, is not treated as an
                // expired session and goes back to the caller.
                if (!storageServiceSessionExpired)
                    throw exception;
            }

            if (storageServiceSessionExpired)
            {
                if (actionLogWarning != null)
                    await actionLogWarning($"DIR RepeatWhenStorageServiceSessionExpiredAsync storageServiceSessionExpired sessionId: {_userSessionId}, _baseUrl: {_baseUrl}, permissionString: {permissionString}").ConfigureAwait(false);

                // The refresh has to happen before the second call, because the lambda picks up
                // _blobStorageServiceData at call time.
                await SetBlobStorageServiceDataAsync(permissionString, cancellationToken).ConfigureAwait(false);
                await blobStorageServiceFunc().ConfigureAwait(false);
            }
        }

        private async Task SetBlobStorageServiceDataAsync(string permissionString, CancellationToken cancellationToken)
        {
            var blobStorageServiceData = await _blobStorageUrlProvider
                .GetBlobStorageServiceUrlAsync(_userSessionId, _baseUrl, _networkCommunicationParams, cancellationToken, permissionString, "DIR")
                .ConfigureAwait(false);

            _blobStorageServiceData = blobStorageServiceData;
        }

        /// <summary>
        /// The code is null when the request failed before a response arrived, and that case never
        /// counts as expired. Only 403 does; 401 or 500 return false.
        /// </summary>
        private bool IsStorageServiceSessionExpired(NetworkCommunicationException exception)
        {
            return exception.HttpStatusCode != null && exception.HttpStatusCode == (int)HttpStatusCode.Forbidden;
        }
    }
}
