using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.Sync
{
    /// <summary>
    /// Events come in before and after pairs for each phase. FullSync uploads only when allowUpload
    /// is true. NormalSync downloads without uploading. UploadOnlyAsync does nothing when there is
    /// nothing to upload. Dispose releases the engine. AddedToWaitQueue reports a sync that is
    /// waiting for another to finish.
    /// </summary>
    public interface ISynchronization : IDisposable
    {
        event EventHandler<SynchronizationStateChangedEventHandler> SynchronizationBeginning;
        event EventHandler<SynchronizationStateChangedEventHandler> SynchronizationBeginned;

        event EventHandler<SynchronizationStateChangedEventHandler> Uploading;
        event EventHandler<SynchronizationStateChangedEventHandler> Uploaded;

        event EventHandler UploadingBlobs;
        event EventHandler UploadedBlobs;

        event EventHandler<SynchronizationStateChangedEventHandler> Downloading;
        event EventHandler<SynchronizationStateChangedEventHandler> Downloaded;

        event EventHandler DownloadingBlobs;
        event EventHandler DownloadedBlobs;
        event EventHandler<SynchronizationStateChangedEventHandler> AddedToWaitQueue;

        event EventHandler<SynchronizationBlobDownloadedEventHandler> BlobDownloaded;
        event EventHandler<SynchronizationSalesFolderDownloadedEventArgs> SalesFolderDownloaded;

        string ServerBasePath { get; }

        /// <summary>
        /// Runs synchonization (Full = Upload + Download).
        /// </summary>
        Task<SynchronizationResult> FullSync(bool allowUpload);

        /// <summary>
        /// Runs synchonization without Upload.
        /// </summary>
        Task<SynchronizationResult> NormalSync();

        /// <summary>Executes only the upload step of the synchronization process is started. The step is executed only if there is something to upload.</summary>
        Task<SynchronizationResult> UploadOnlyAsync();

        /// <summary>Cancells the currently running sync job.</summary>
        void CancelCurrentlyRunningSync();
    }
}
