/*
 * Intent action strings that SyncService's OnStartCommand compares against to choose which
 * AndroidSync operation to run. A changed value must still match what callers put in their
 * intents.
 */
namespace Ixritec.Sync.Client.MonoAndroid
{
    public class ActionTypeName
    {
        internal const string Synchronize = "ixritec.sync.client.Synchronize";
        internal const string CancelSynchronization = "ixritec.sync.client.cancelSynchronization";
        internal const string DownloadBlobs = "ixritec.sync.client.DownloadBlobs";
        internal const string ProcessDownloadPackage = "ixritec.sync.client.ProcessDownloadPackage";
        internal const string SynchronizeBackground = "ixritec.sync.client.SynchronizeBackground";
        /// <summary>
        /// OnStartCommand handles ProcessUploadPackages and BackgroundUploadBlob, but neither is in
        /// SyncService's intent filter, so only intents that name the service directly reach them.
        /// </summary>
        internal const string ProcessUploadPackages = "ixritec.sync.client.ProcessUploadPackages";
        internal const string BackgroundUploadBlob = "ixritec.sync.client.BackgroundUploadBlob";
        internal const string SynchronizationRunning = "ixritec.sync.client.SynchronizationRunning";
        internal const string BackgroundSynchronizationUploadRunning = "ixritec.sync.client.BackgroundSynchronizationUploadRunning";
        internal const string SynchronizationExistsUploadPackage = "ixritec.sync.client.SynchronizationExistsUploadPackage";
    }
}
