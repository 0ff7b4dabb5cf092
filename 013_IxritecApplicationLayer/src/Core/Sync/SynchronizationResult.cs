/*
 * Wraps a core sync result and adds whether a synchronized user was missing and the blob download
 * outcome. SaveLastSyncResult reads CoreSyncResult from it.
 */
using DalleZo.BlobSynchronization.Core;

namespace Ixritec.ApplicationLayer.Core.Sync
{
    public class SynchronizationResult
    {
        #region Constructors
        internal SynchronizationResult(CoreSyncResult syncResult)
        {
            CoreSyncResult = syncResult;
        }
        #endregion

        #region Public properties
        public CoreSyncResult CoreSyncResult { get; private set; }
        public bool SynchronizedUserMissing { get; internal set; }
        public DownloadBlobsResult DownloadBlobsResult { get; internal set; }
        #endregion
    }
}
