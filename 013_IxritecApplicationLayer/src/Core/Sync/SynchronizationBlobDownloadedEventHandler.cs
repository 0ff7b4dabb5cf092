/*
 * Snapshots the downloaded and total blob counts from a blob-download event object when
 * constructed. The two ints are copied once, so later changes to the source object do not show
 * here.
 */
using DalleZo.BlobSynchronization.Core;

namespace Ixritec.ApplicationLayer.Core.Sync
{
    public class SynchronizationBlobDownloadedEventHandler
    {
        #region Constructors
        internal SynchronizationBlobDownloadedEventHandler(BlobDownloadedEventHandler blobDownloadedEventHandler)
        {
            DownloadedBlobsCount = blobDownloadedEventHandler.DownloadedBlobsCount;
            TotalBlobsCount = blobDownloadedEventHandler.TotalBlobsCount;
        }
        #endregion

        #region Public properties
        public int DownloadedBlobsCount { get; private set; }
        public int TotalBlobsCount { get; private set; }
        #endregion
    }
}
