using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Core.Sync
{
    /// <summary>
    /// A value object representing result of <see cref="BlobDownloadSyncProgressHandler.DownloadBlobsAsync"/> method.
    /// </summary>
    public class DownloadBlobsResult
    {
        /// <summary>
        /// The sequence is stored as given, not copied, so later changes to a backing collection
        /// show through FailedBlobs.
        /// </summary>
        internal DownloadBlobsResult(IEnumerable<string> failedBlobs, int resultCode)
        {
            FailedBlobs = failedBlobs;
            ResultCode = resultCode;
        }

        /// <summary>
        /// Blob ids of blobs, which were not able to be downloaded by the sync operation.
        /// </summary>
        public IEnumerable<string> FailedBlobs { get; private set; }

        /// <summary>
        /// Result code of the blob download sync operation (defined in <see cref="SyncResultCodes"/>).
        /// </summary>
        public int ResultCode { get; internal set; }
    }
}
