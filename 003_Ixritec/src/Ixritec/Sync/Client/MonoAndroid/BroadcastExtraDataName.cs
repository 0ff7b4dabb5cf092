/*
 * Extra keys for sync broadcasts. Unlike the action strings, they are bare names without the
 * ixritec.sync.client prefix. The last three share their names with the status actions in
 * BroadcastAction.
 */
namespace Ixritec.Sync.Client.MonoAndroid
{
    public class BroadcastExtraDataName
    {
        public const string ReturnCode = "returnCode";
        public const string ReturnDetails = "returnDetails";
        public const string ReturnJsonData = "returnJsonData";
        public const string CreatedDateTime = "createdDateTime";
        public const string SyncAction = "syncAction";
        public const string SyncStatus = "syncStatus";
        public const string IsSynchronizationRunning = "isSynchronizationRunning";
        public const string ExistsSynchronizationUploadPackage = "existsSynchronizationUploadPackage";
        public const string IsBackgroundSynchronizationUploadRunning = "isBackgroundSynchronizationUploadRunning";
    }
}
