/*
 * Persists push notifications in one private SharedPreferences file so they can be tracked per
 * session. Each notification is stored as XML under the PushNotification prefix followed by its
 * session id. A separate PushNotificationIds entry holds the '|'-separated list of those ids,
 * which is what GetStoredPushNotifications walks. Saving adds to both, removing deletes from both,
 * and acknowledging rewrites only the notification entry. Entries that fail to load are logged and
 * purged from both places.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Android.App;
using Android.Content;
using DalleZo.AndroidServices.Core;
using DalleZo.PushNotifications.Contract;

namespace AndroidPushNotificationService.PushNotifications
{
    /// <summary>
    /// Implements simple shared preferences with serialized push notifications.
    /// </summary>
    internal class PushNotificationServiceStore
    {
        private readonly AndroidLogger _androidLogger;

        internal PushNotificationServiceStore(AndroidLogger androidLogger)
        {
            _androidLogger = androidLogger;
        }

        /// <summary>
        /// Saves push notification to storage if not exists.
        /// </summary>
        /// <param name="pushNotification"></param>
        /// <returns>New <see cref="StoredPushNotification"/> serialized deserialized from storage</returns>
        public StoredPushNotification SavePushNotificationIfNeeded(PushNotification pushNotification)
        {
            StoredPushNotification storedPushNotification;
            string settingKey = CreateSettingKey(pushNotification.SessionId.ToString());
            string existingStoredPushNotification = GetSettingAsString(settingKey);

            if (string.IsNullOrEmpty(existingStoredPushNotification))
            {
                // New entries start with Created status.
                storedPushNotification = new StoredPushNotification(pushNotification);
                SetSettingAsString(settingKey, storedPushNotification.Serialize());
                SavePushNotificationId(pushNotification.SessionId);
            }
            else
            {
                storedPushNotification = StoredPushNotification.Deserialize(existingStoredPushNotification);
            }

            return storedPushNotification;
        }

        /// <summary>
        /// Changes status of push notification.
        /// </summary>
        /// <param name="storedPushNotification"></param>
        public void ChangePushNotificationStatusToAcknowledged(StoredPushNotification storedPushNotification)
        {
            string settingKey = CreateSettingKey(storedPushNotification.SessionId.ToString());
            DiscardSetting(settingKey);

            storedPushNotification.Status = StoredPushNotificationStatus.Acknowledged;

            SetSettingAsString(settingKey, storedPushNotification.Serialize());
        }

        /// <summary>
        /// Removes specified push notification from shared preferences.
        /// </summary>
        /// <param name="storedPushNotification"></param>
        public void RemovePushNotification(StoredPushNotification storedPushNotification)
        {
            string settingKey = CreateSettingKey(storedPushNotification.SessionId.ToString());
            DiscardSetting(settingKey);
            DeletePushNotificationId(storedPushNotification.SessionId);
        }

        /// <summary>
        /// Retrieves stored push notifications.
        /// </summary>
        /// <returns><see cref="IEnumerable{StoredPushNotification}"/></returns>
        public IEnumerable<StoredPushNotification> GetStoredPushNotifications()
        {
            List<StoredPushNotification> storedPushNotifications = new List<StoredPushNotification>();

            string existingSessionIds = GetSettingAsString(PushNotificationIdsSetting);
            string[] sessionIds = new string[] { };
            if (!string.IsNullOrEmpty(existingSessionIds))
            {
                // The id list is split once before the loop, so deletions from the index inside
                // the loop don't affect this pass.
                sessionIds = existingSessionIds.Split(PushNotificationIdsSettingSeparator);
            }

            foreach (string sessionId in sessionIds)
            {
                string settingKey = CreateSettingKey(sessionId);
                string existingStoredPushNotification = GetSettingAsString(settingKey);
                try
                {
                    // A missing entry gives a null string, and StringReader throws on null, so it
                    // takes the same cleanup path as malformed XML.
                    storedPushNotifications.Add(StoredPushNotification.Deserialize(existingStoredPushNotification));
                }
                catch (Exception e)
                {
                    _androidLogger.LogWarning($"Could not process push notification for session id {sessionId}, push notification content is {existingStoredPushNotification}. Parsing error: {e} Removing push notification from stack.");
                    DiscardSetting(settingKey);

                    Guid sessionGuid;
                    // The index is cleaned only when the stored id parses as a Guid; other ids
                    // stay listed and fail again on every later read.
                    if (Guid.TryParse(sessionId, out sessionGuid))
                    {
                        DeletePushNotificationId(sessionGuid);
                    }
                }
            }
            return storedPushNotifications;
        }

        /// <summary>
        /// The key is the prefix joined directly to the id, for example PushNotification followed
        /// by the Guid text.
        /// </summary>
        private string CreateSettingKey(string sessionId)
        {
            return PushNotificationSetting + sessionId;
        }

        /// <summary>
        /// Appends to the index; with A stored, saving B gives "A|B", and an empty index gives just
        /// "B" with no leading separator.
        /// </summary>
        private void SavePushNotificationId(Guid sessionId)
        {
            string separator = PushNotificationIdsSettingSeparator.ToString();
            string existingSessionIds = GetSettingAsString(PushNotificationIdsSetting);
            DiscardSetting(PushNotificationIdsSetting);
            if (string.IsNullOrEmpty(existingSessionIds))
            {
                existingSessionIds = string.Empty;
                separator = string.Empty;
            }

            string settingValue = $"{existingSessionIds}{separator}{sessionId}";
            SetSettingAsString(PushNotificationIdsSetting, settingValue);
        }

        /// <summary>
        /// Rebuilds the index without the id; removing B from "A|B|C" gives "A|C", and the
        /// separator starts empty so the result never begins with '|'.
        /// </summary>
        private void DeletePushNotificationId(Guid sessionId)
        {
            string separator = string.Empty;
            string existingSessionIds = GetSettingAsString(PushNotificationIdsSetting);
            string[] sessionIds = new string[] { };
            if (!string.IsNullOrEmpty(existingSessionIds))
            {
                sessionIds = existingSessionIds.Split(PushNotificationIdsSettingSeparator);
            }

            string settingValue = string.Empty;

            foreach (var currentSessionId in sessionIds)
            {
                if (currentSessionId != sessionId.ToString())
                {
                    settingValue = $"{settingValue}{separator}{currentSessionId}";
                    separator = PushNotificationIdsSettingSeparator.ToString();
                }
            }

            // If nothing remains, the index key is removed rather than stored as an empty string.
            DiscardSetting(PushNotificationIdsSetting);

            if (!string.IsNullOrEmpty(settingValue))
            {
                SetSettingAsString(PushNotificationIdsSetting, settingValue);
            }
        }

        /// <summary>
        /// Removing a key that isn't present is a no-op and skips opening an editor.
        /// </summary>
        private void DiscardSetting(string key)
        {
            // The lock is static, so edits from every store instance are serialized.
            lock (_syncLock)
            {
                using (var sharedPreferences = Application.Context.GetSharedPreferences(PushNotificationServiceStoreSharedPreferencesName, FileCreationMode.Private))
                {
                    if (sharedPreferences.Contains(key))
                    {
                        using (var editor = sharedPreferences.Edit())
                        {
                            editor.Remove(key);
                            editor.Apply();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a missing key, which callers test with IsNullOrEmpty; reads are not
        /// locked.
        /// </summary>
        private string GetSettingAsString(string key)
        {
            string value = null;
            using (var sharedPreferences = Application.Context.GetSharedPreferences(PushNotificationServiceStoreSharedPreferencesName, FileCreationMode.Private))
            {
                if (sharedPreferences.Contains(key))
                {
                    value = sharedPreferences.GetString(key, null);
                }
            }

            return value;
        }

        private void SetSettingAsString(string key, string value)
        {
            lock (_syncLock)
            {
                using (var sharedPreferences = Application.Context.GetSharedPreferences(PushNotificationServiceStoreSharedPreferencesName, FileCreationMode.Private))
                {
                    using (var editor = sharedPreferences.Edit())
                    {
                        editor.PutString(key, value);
                        // Apply updates the in-memory preferences at once and writes to disk in
                        // the background, so an immediate read sees the new value.
                        editor.Apply();
                    }
                }
            }
        }

        private const string PushNotificationSetting = "PushNotification";

        private const string PushNotificationIdsSetting = "PushNotificationIds";

        private const char PushNotificationIdsSettingSeparator = '|';

        private const string PushNotificationServiceStoreSharedPreferencesName = "PushNotificationServiceStore";

        private static readonly object _syncLock = new object();
    }

    /// <summary>
    /// Represents serialized push notification.
    /// </summary>
    public class StoredPushNotification : PushNotification
    {
        /// <summary>
        /// Needed for serialization.
        /// </summary>
        public StoredPushNotification() : base() { }

        /// <summary>
        /// Copies the message, session id and type and starts in Created status.
        /// </summary>
        internal StoredPushNotification(PushNotification pushNotification)
        {
            Message = pushNotification.Message;
            SessionId = pushNotification.SessionId;
            Type = pushNotification.Type;
            Status = StoredPushNotificationStatus.Created;
        }

        /// <summary>
        /// Current stored push notification status.
        /// </summary>
        [DataMember]
        internal StoredPushNotificationStatus Status { get; set; }

        /// <summary>
        /// Carries <see cref="Status"/> through <see cref="XmlSerializer"/>, which writes only public members.
        /// </summary>
        public string StatusValue
        {
            get { return Status.ToString(); }
            // Enum.Parse throws on an unknown name, which makes the whole Deserialize fail;
            // GetStoredPushNotifications then purges the entry.
            set { Status = (StoredPushNotificationStatus)Enum.Parse(typeof(StoredPushNotificationStatus), value); }
        }

        /// <summary>
        /// Serializes push notification to string using standard serializer <see cref="XmlSerializer"/> 
        /// </summary>
        /// <returns>String with serialized push notification</returns>
        public string Serialize()
        {
            // Serializes as the runtime type, while Deserialize always reads as
            // StoredPushNotification.
            var serializer = new XmlSerializer(GetType());
            TextWriter writer = new StringWriter();
            serializer.Serialize(writer, this);
            return writer.ToString();
        }

        /// <summary>
        /// Deserializes serialized push notification using standard <see cref="XmlSerializer"/>
        /// </summary>
        /// <param name="pushNotification"></param>
        /// <returns>new instance of <see cref="StoredPushNotification"/></returns>
        public static StoredPushNotification Deserialize(string pushNotification)
        {
            var serializer = new XmlSerializer(typeof(StoredPushNotification));
            TextReader reader = new StringReader(pushNotification);

            return (StoredPushNotification)serializer.Deserialize(reader);
        }
    }
}
