/*
 * Persists and reads the times of the last successful upload sync and download sync, storing each
 * as a string under its own key in the application settings. Writes and reads share one lock and
 * use the invariant culture. A value written on a device with one culture therefore parses back
 * the same under another.
 */
using System;
using System.Globalization;

namespace Ixritec.ApplicationLayer.Core.Sync
{
    internal class LastSyncDate
    {
        private const string LastUploadSynchronizationSuccessfulDateTimeKey = "LastUploadSynchronizationSuccessfulDateTime";
        private const string LastDownloadSynchronizationSuccessfulDateTimeKey = "LastDownloadSynchronizationSuccessfulDateTime";

        /// <summary>
        /// Shared by both the save and read paths, so within this process a key is never written
        /// and read at the same moment through this class.
        /// </summary>
        private static readonly object _syncKey = new object();

        internal static void SaveUpload(DateTime lastSyncDateTime)
        {
            SaveDatetimeForKey(LastUploadSynchronizationSuccessfulDateTimeKey, lastSyncDateTime);
        }

        internal static void SaveDownload(DateTime lastSyncDateTime)
        {
            SaveDatetimeForKey(LastDownloadSynchronizationSuccessfulDateTimeKey, lastSyncDateTime);
        }

        internal static DateTime? GetLastSuccessfulUploadDateTime()
        {
            return GetDatetimeForKey(LastUploadSynchronizationSuccessfulDateTimeKey);
        }

        internal static DateTime? GetLastSuccessfulDownloadDateTime()
        {
            return GetDatetimeForKey(LastDownloadSynchronizationSuccessfulDateTimeKey);
        }

        private static void SaveDatetimeForKey(string key, DateTime lastSyncDateTime)
        {
            lock (_syncKey)
            {
                // The invariant culture's general format keeps the date and time only to the
                // second, so fractional seconds are not saved.
                ApplicationSessionContext.Instance
                    .ApplicationSettingsFactory
                    .Create()
                    .SetSettingAsString(key,
                                        lastSyncDateTime.ToString(CultureInfo.InvariantCulture)
                                        );
            }
        }

        private static DateTime? GetDatetimeForKey(string key)
        {
            DateTime? dateTime = null;
            lock (_syncKey)
            {
                var dateTimeAsString = ApplicationSessionContext.Instance
                                                      .ApplicationSettingsFactory
                                                      .Create()
                                                      .GetSettingAsString(key);
                // Returns null when the key was never saved or holds an empty string. A stored
                // value that is not a valid date makes DateTime.Parse throw.
                if (!String.IsNullOrEmpty(dateTimeAsString))
                {
                    dateTime = DateTime.Parse(dateTimeAsString, CultureInfo.InvariantCulture);
                }
            }

            return dateTime;
        }
    }
}
