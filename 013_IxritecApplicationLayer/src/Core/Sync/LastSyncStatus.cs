/*
 * Stores four sync success flags as "True"/"False" strings in the application settings and reads
 * them back, treating a missing value as success. The background data, blob download and blob
 * upload flags are saved through ExecuteSaveStatusAction. That method compares the AND of those
 * three flags before and after the write and notifies the session context only when the combined
 * state changes. The normal sync flag is saved directly and is not part of that combined state.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Sync
{
    internal static class LastSyncStatus
    {
        private const string LastBackgroundSynchronizationDataStatusKey = "LastBackgroundSynchronizationDataStatus";
        private const string LastSynchronizationDownloadBlobStatusKey = "LastSynchronizationDownloadBlobStatus";
        private const string LastSynchronizationUploadBlobStatusKey = "LastSynchronizationUploadBlobStatus";
        private const string LastNormalSynchronizationStatusKey = "LastNormalSynchronizationStatus";
        private static readonly object SyncKeyLock = new object();

        internal static void SaveBackgroundLastLastSynchronizationDataStatus(bool isSuccessful)
        {

            ExecuteSaveStatusAction(() =>
                {
                                    SaveBoolForKey(LastBackgroundSynchronizationDataStatusKey, isSuccessful);
                }
            );
        }

        internal static void SaveLastSynchronizationDownloadBlobStatus(bool isSuccessful)
        {
            ExecuteSaveStatusAction(() => SaveBoolForKey(LastSynchronizationDownloadBlobStatusKey, isSuccessful));
        }

        internal static void SaveLastSynchronizationUploadBlobStatus(bool isSuccessful)
        {
            ExecuteSaveStatusAction(() => SaveBoolForKey(LastSynchronizationUploadBlobStatusKey, isSuccessful));
        }


        /// <summary>
        /// Bypasses ExecuteSaveStatusAction, so saving this flag never raises the sync warning
        /// notification.
        /// </summary>
        internal static void SaveNormalSynchronizationStatus(bool isSuccessful)
        {
            SaveBoolForKey(LastNormalSynchronizationStatusKey, isSuccessful);
        }

        internal static bool GetBackgroundSynchronizationDataStatus()
        {
            return GetBoolForKey(LastBackgroundSynchronizationDataStatusKey);
        }

        internal static bool GetLastSynchronizationDownloadBlobStatus()
        {
            return GetBoolForKey(LastSynchronizationDownloadBlobStatusKey);
        }

        internal static bool GetLastSynchronizationUploadBlobStatus()
        {
            return GetBoolForKey(LastSynchronizationUploadBlobStatusKey);
        }

        internal static bool GetLastNormalSynchronizationStatus()
        {
            return GetBoolForKey(LastNormalSynchronizationStatusKey);
        }

        /// <summary>
        /// Boolean.ToString writes "True" or "False", which GetBoolForKey parses back.
        /// </summary>
        private static void SaveBoolForKey(string key, bool syncStatus)
        {
            lock (SyncKeyLock)
            {
                    ApplicationSessionContext.Instance
                                             .ApplicationSettingsFactory
                                             .Create()
                                             .SetSettingAsString(key, syncStatus.ToString());
            }
        }

        /// <summary>
        /// Starts from true, so a key never written, an empty string, or text that Boolean.TryParse
        /// rejects all read as successful. TryParse ignores case, so "true" and "True" both parse.
        /// </summary>
        private static bool GetBoolForKey(string key)
        {
            var syncStatus = true;
            lock (SyncKeyLock)
            {
                var syncStatusAsString = ApplicationSessionContext.Instance
                                                                  .ApplicationSettingsFactory
                                                                  .Create()
                                                                  .GetSettingAsString(key);
                if (!string.IsNullOrEmpty(syncStatusAsString) && Boolean.TryParse(syncStatusAsString, out var syncBoolStatus))
                {
                    syncStatus = syncBoolStatus;
                }
            }

            return syncStatus;
        }

        /// <summary>
        /// With all three flags true, saving a failed blob download turns the combined value from
        /// true to false and raises OnSyncWarningStatusChanged. Saving a failed upload next keeps
        /// it false, so no event fires. The event fires again only when every one of the three
        /// flags is true once more.
        /// </summary>
        private static void ExecuteSaveStatusAction(Action saveAction)
        {
            var prevStatusBack = GetBackgroundSynchronizationDataStatus();
            var prevStatusBlobDown = GetLastSynchronizationDownloadBlobStatus();
            var prevStatusBlobUp = GetLastSynchronizationUploadBlobStatus();
            var prevSync = prevStatusBack && prevStatusBlobDown && prevStatusBlobUp;
            saveAction();
            var currStatusBack = GetBackgroundSynchronizationDataStatus();
            var currStatusBlobDown = GetLastSynchronizationDownloadBlobStatus();
            var currStatusBlobUp = GetLastSynchronizationUploadBlobStatus();
            var currSync = currStatusBack && currStatusBlobDown && currStatusBlobUp;
            if (prevSync != currSync)
            {
                ApplicationSessionContext.Instance.OnSyncWarningStatusChanged();
            }
        }
    }
}
