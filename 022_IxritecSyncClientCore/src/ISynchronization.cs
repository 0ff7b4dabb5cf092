/*
 * Public surface of the sync client. It raises events around the upload, session start, download,
 * wait queue, upgrade-script and database-upgrade stages. Its operations build upload packages,
 * run a sync, process a downloaded package, check for pending packages and cancel. Start works
 * from SyncInfo and returns a SyncResult, while building and processing packages work from a
 * connection string and a key. Each of these three calls has an allowUpgrade flag that defaults to
 * true.
 */
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Client.Core.Uploading;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core
{
    public interface ISynchronization
    {
        event System.EventHandler Uploading;
        event System.EventHandler Uploaded;
        event System.EventHandler<SyncUploadPackageEventArgs> PackageUploaded;
        event System.EventHandler<SyncUploadPackageEventArgs> UploadingPackageFailed;
        event System.EventHandler SynchronizationBeginning;
        event System.EventHandler SynchronizationBeginned;
        event System.EventHandler Downloading;
        event System.EventHandler Downloaded;
        event System.EventHandler AddedToWaitQueue;
        event System.EventHandler UpgradeScriptDownloading;
        event System.EventHandler UpgradeScriptDownloaded;
        event System.EventHandler DatabaseUpgrading;
        event System.EventHandler DatabaseUpgraded;
        
        IFolder GetLogFolder();

        void CreateUploadPackage(string connectionString, string key, SyncMode syncMode, bool allowUpgrade = true);
        SyncResult Start(SyncInfo syncInfo, bool resetCancelToken = false, bool allowUpgrade = true);
        void ProcessDownloadPackage(string connectionString, string key, bool allowUpgrade = true, bool isFullSync = false);
        bool ExistsNotProcessedDownloadPackage();
        /// <summary>
        /// Returns No, AllUploadOnly or LeastOneNormal instead of a plain bool.
        /// </summary>
        ExistUploadPackages ExistsNotProcessedUploadPackage();
        bool ExistsNotProcessedAutomaticUploadPackage();
        void Cancel();
    }
}
