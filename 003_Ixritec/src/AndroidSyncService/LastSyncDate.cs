/*
 * Stores and reads the time of the last successful synchronization in the private "AndroidSync"
 * shared preferences, with one static lock serializing Save and Get.
 */
using Android.Content;
using System;
using System.Globalization;
using System.Text;

namespace AndroidSyncService
{
    internal class LastSyncDate
    {
        static readonly object _syncKey = new Object();
        internal static void Save(DateTime lastSyncDateTime)
        {
            lock (_syncKey)
            {
                using (var prefs = Android.App.Application.Context.GetSharedPreferences("AndroidSync", FileCreationMode.Private))
                using (var prefEditor = prefs.Edit())
                {
                    // The invariant culture fixes the text format, so Get parses it identically
                    // whatever the device locale.
                    prefEditor.PutString(SharedPreferencesKeys.LastSynchronizationSuccessfulDateTimeKey, lastSyncDateTime.ToString(CultureInfo.InvariantCulture));
                    prefEditor.Apply();
                }
            }
        }

        internal static DateTime? Get()
        {
            DateTime? result = null;
            lock (_syncKey)
            {
                using (var prefs = Android.App.Application.Context.GetSharedPreferences("AndroidSync", FileCreationMode.Private))
                {
                    var val = prefs.GetString(SharedPreferencesKeys.LastSynchronizationSuccessfulDateTimeKey, null);
                    // A missing key (default null) or empty text leaves the result null, meaning
                    // no successful sync is recorded.
                    if (!string.IsNullOrEmpty(val))
                    {
                        result = DateTime.Parse(val, CultureInfo.InvariantCulture);
                    }
                }
            }
            return result;
        }
    }
}
