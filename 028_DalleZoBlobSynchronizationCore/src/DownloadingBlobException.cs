/*
 * Exception that carries the names of blobs that failed to download, keeping the given sequence
 * reference as is.
 */
using System.Collections.Generic;

namespace DalleZo.BlobSynchronization.Core
{
    public class DownloadingBlobException : System.Exception
    {
        public DownloadingBlobException(IEnumerable<string> failedBlobs)
        {
            FailedBlobs = failedBlobs;
        }

        public IEnumerable<string> FailedBlobs { get; private set; }
    }
}
