/*
 * Action strings for sync broadcasts. Most of them come in pairs that mark the start and end of a
 * phase: blob upload, data upload, download, blob download, upgrade data and database upgrade.
 * These are followed by the end actions, the background-sync actions and the status-answer
 * actions. Intent actions are matched as exact, case-sensitive strings, so receivers must use
 * these values unchanged.
 */
namespace Ixritec.Sync.Client.MonoAndroid
{
    public class BroadcastAction
    {
        public const string SynchronizationBeginning = "ixritec.sync.client.beginning";
        public const string SynchronizationBeginned = "ixritec.sync.client.beginned";

        public const string UploadingBlobs = "ixritec.sync.client.uploadingBlobs";
        public const string UploadedBlobs = "ixritec.sync.client.uploadedBlobs";

        public const string Uploading = "ixritec.sync.client.uploading";
        public const string Uploaded = "ixritec.sync.client.uploaded";

        public const string Downloading = "ixritec.sync.client.downloading";
        public const string Downloaded = "ixritec.sync.client.downloaded";

        public const string DownloadingBlobs = "ixritec.sync.client.downloadingBlobs";
        /// <summary>
        /// DownloadingBlobsProgress sits between DownloadingBlobs and DownloadedBlobs and is the
        /// only progress action in the class.
        /// </summary>
        public const string DownloadingBlobsProgress = "ixritec.sync.client.downloadingBlobsProgress";
        public const string DownloadedBlobs = "ixritec.sync.client.downloadedBlobs";

        public const string AddedToWaitQueue = "ixritec.sync.client.addedToWaitQueue";
        public const string WaitForBackgroundSync = "ixritec.sync.client.waitForBackgroundSync";

        public const string UpgradeDataDownloading = "ixritec.sync.client.upgradeDataDownloading";
        public const string UpgradeDataDownloaded = "ixritec.sync.client.upgradeDataDownloaded";

        public const string DatabaseUpgrading = "ixritec.sync.client.databaseUpgrading";
        public const string DatabaseUpgraded = "ixritec.sync.client.databaseUpgraded";

        public const string UploadPackageCreated = "ixritec.sync.client.uploadPackageCreated";

        /// <summary>
        /// End, EndData and EndDownloadingBlobs are separate strings, so a receiver registered for
        /// one end action does not get the others.
        /// </summary>
        public const string End = "ixritec.sync.client.end";
        public const string EndData = "ixritec.sync.client.endData";
        public const string EndDownloadingBlobs = "ixritec.sync.client.endDownloadingBlobs";
        public const string ProcessDownloadPackageEnd = "ixritec.sync.client.processDownloadPackageEnd";

        public const string BackgroundSyncFailed = "ixritec.sync.client.backgroundSyncFailed";

        public const string BackgroundSyncUploadPackageCreated = "ixritec.sync.client.backgroundSyncUploadPackageCreated";
        public const string BackgroundSyncPackageDownloaded = "ixritec.sync.client.backgroundSyncPackageDownloaded";
        public const string BackgroundSyncPackageUploaded = "ixritec.sync.client.backgroundSyncPackageUploaded";
        public const string BackgroundSyncPackageUploadFailed = "ixritec.sync.client.backgroundSyncPackageUploadFailed";
        public const string BackgroundSyncUploadStarted = "ixritec.sync.client.backgroundSyncUploadStarted";
        public const string BackgroundSyncUploadFinished = "ixritec.sync.client.backgroundSyncUploadFinished";
        public const string BackgroundUploadBlobFailed = "ixritec.sync.client.backgroundUploadBlobFailed";
        public const string SyncStatusChanged = "ixritec.sync.client.syncStatusChanged";

        /// <summary>
        /// IsSynchronizationRunning has exactly the same value as
        /// ActionTypeName.SynchronizationRunning, so a filter for that string matches both the
        /// request and this reply. The other two status actions differ from their ActionTypeName
        /// counterparts in case or wording.
        /// </summary>
        public const string IsSynchronizationRunning = "ixritec.sync.client.SynchronizationRunning";
        public const string ExistsSynchronizationUploadPackage = "ixritec.sync.client.existsSynchronizationUploadPackage";
        public const string IsBackgroundSynchronizationUploadRunning = "ixritec.sync.client.backgroundSynchronizationUploadRunning";
    }
}
