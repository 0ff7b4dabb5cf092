/*
 * Persists push notifications in application settings. Each one is stored as XML under a key made
 * from a fixed prefix plus its session id, and a separate '|'-joined index of ids lets them be
 * enumerated. SavePushNotificationIfNeeded writes a notification only the first time its session
 * id is seen and otherwise returns the stored copy, so an earlier status survives. Acknowledging
 * rewrites the entry, and removal drops both the entry and its id in the index.
 * GetStoredPushNotifications walks the index; it logs, discards and unindexes any entry that fails
 * to deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Ixritec.ApplicationLayer.Core;
using DalleZo.PushNotifications.Contract;

namespace Ixritec.ApplicationLayer.PushNotifications
{
    // Unacknowledged push notifications are kept in the application settings
    // rather than in the database.
    class PushNotificationServiceStore
    {
        private const string PushNotificationSetting = "PushNotification";
        /// <summary>
        /// Names the index setting, which holds the stored session ids joined by the separator
        /// below.
        /// </summary>
        private const string PushNotificationIdsSetting = "PushNotificationIds";
        private const char PushNotificationIdsSettingSeparator = '|';

        private IApplicationSettings _applicationSettings;

        internal PushNotificationServiceStore()
        {
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
        }

        public StoredPushNotification SavePushNotificationIfNeeded(PushNotification pushNotification)
        {
            StoredPushNotification storedPushNotification;
            // The key depends only on the session id, so notifications sharing a session id map to
            // one entry.
            var settingKey = CreateSettingKey(pushNotification.SessionId.ToString());

            var pushNotificationInString = _applicationSettings.GetSettingAsString(settingKey);
            // A null or empty value counts as not stored; only then is the notification written
            // and its id appended to the index, which keeps ids from being indexed twice.
            if (string.IsNullOrEmpty(pushNotificationInString))
            {
                storedPushNotification = new StoredPushNotification(pushNotification);
                _applicationSettings.SetSettingAsString(settingKey, storedPushNotification.Serialize());
                SavePushNotificationId(pushNotification.SessionId);
            }
            else
            {
                // The existing entry wins: the incoming notification is not written, and the
                // stored status, possibly Acknowledged, is returned. Unparseable content throws
                // out of this method, because no catch exists here.
                storedPushNotification = StoredPushNotification.Deserialize(pushNotificationInString);
            }

            return storedPushNotification;
        }

        public void ChangePushNotificationStatusToAcknowledged(StoredPushNotification storedPushNotification)
        {
            var settingKey = CreateSettingKey(storedPushNotification.SessionId.ToString());
            // The index is left untouched, because the id stays stored; only the entry's content
            // is replaced.
            _applicationSettings.DiscardSetting(settingKey);
            // This also changes the caller's object, so it reflects Acknowledged afterwards.
            storedPushNotification.Status = StoredPushNotificationStatus.Acknowledged;
            _applicationSettings.SetSettingAsString(settingKey, storedPushNotification.Serialize());
        }

        public void RemovePushNotification(StoredPushNotification storedPushNotification)
        {
            var settingKey = CreateSettingKey(storedPushNotification.SessionId.ToString());
            _applicationSettings.DiscardSetting(settingKey);
            DeletePushNotificationId(storedPushNotification.SessionId);
        }

        public IEnumerable<StoredPushNotification> GetStoredPushNotifications()
        {
            var loadedPushNotifications = new List<StoredPushNotification>();

            var pushNotificationIdsInString = _applicationSettings.GetSettingAsString(PushNotificationIdsSetting);
            var pushNotificationIds = Array.Empty<string>();
            if (!string.IsNullOrEmpty(pushNotificationIdsInString))
            {
                pushNotificationIds = pushNotificationIdsInString.Split(PushNotificationIdsSettingSeparator);
            }

            // Iterates the array split off earlier, so DeletePushNotificationId can rewrite the
            // index setting inside the loop without affecting this iteration.
            foreach (var pushNotificationId in pushNotificationIds)
            {
                var settingKey = CreateSettingKey(pushNotificationId);
                var pushNotificationInString = _applicationSettings.GetSettingAsString(settingKey);
                try
                {
                    // Content that cannot be parsed, including an empty or missing value, throws
                    // and is handled by the catch below.
                    loadedPushNotifications.Add(StoredPushNotification.Deserialize(pushNotificationInString));
                }
                catch (Exception ex)
                {
                    ApplicationSessionContext.Instance.Logger.LogWarningAsync($"Could not process push notification for session id {pushNotificationId}, push notification content is {pushNotificationInString}. Parsing error: {ex} Removing push notification from stack.");
                    _applicationSettings.DiscardSetting(settingKey);
                    // Only ids that parse as a Guid are removed from the index, since
                    // DeletePushNotificationId matches against a Guid's string form.
                    if (Guid.TryParse(pushNotificationId, out var pushNotificationIdAsGuid))
                    {
                        DeletePushNotificationId(pushNotificationIdAsGuid);
                    }
                }

            }

            return loadedPushNotifications;
        }

        private string CreateSettingKey(string sessionId)
        {
            // Plain concatenation with no delimiter: for a Guid session id the key is the prefix
            // followed by the id's 36-character string.
            return (PushNotificationSetting + sessionId);
        }

        private void SavePushNotificationId(Guid sessionId)
        {
            var pushNotificationIdSeparator = PushNotificationIdsSettingSeparator.ToString();
            string pushNotificationIdsInString = _applicationSettings.GetSettingAsString(PushNotificationIdsSetting);
            _applicationSettings.DiscardSetting(PushNotificationIdsSetting);
            if (string.IsNullOrEmpty(pushNotificationIdsInString))
            {
                pushNotificationIdsInString = string.Empty;
                pushNotificationIdSeparator = string.Empty;
            }
            // With an index of 'a|b' and new id c the result is 'a|b|c'; with no index the
            // separator is dropped, giving just 'c'.
            pushNotificationIdsInString = pushNotificationIdsInString + pushNotificationIdSeparator + sessionId.ToString();

            _applicationSettings.SetSettingAsString(PushNotificationIdsSetting, pushNotificationIdsInString);
        }

        private void DeletePushNotificationId(Guid sessionId)
        {
            // Starts empty so that the first kept id gets no leading separator.
            var pushNotificationIdSeparator = string.Empty;
            var pushNotificationIdsInString = _applicationSettings.GetSettingAsString(PushNotificationIdsSetting);
            var pushNotificationIds = Array.Empty<string>();
            if (!string.IsNullOrEmpty(pushNotificationIdsInString))
            {
                pushNotificationIds = pushNotificationIdsInString.Split(PushNotificationIdsSettingSeparator);
            }
            var pushNotificationIdsToPreserve = string.Empty;
            foreach (var pushNotificationId in pushNotificationIds)
            {
                // Drops every occurrence of the id, not just the first.
                if (pushNotificationId != sessionId.ToString())
                {
                    pushNotificationIdsToPreserve = pushNotificationIdsToPreserve + pushNotificationIdSeparator + pushNotificationId;
                    // Removing b from 'a|b|c': a is appended with no separator, b is skipped, and
                    // c gets '|', giving 'a|c'.
                    pushNotificationIdSeparator = PushNotificationIdsSettingSeparator.ToString();
                }
            }
            _applicationSettings.DiscardSetting(PushNotificationIdsSetting);
            // When no id remains, the index setting stays discarded rather than being stored as an
            // empty string.
            if (!string.IsNullOrEmpty(pushNotificationIdsToPreserve))
            {
                _applicationSettings.SetSettingAsString(PushNotificationIdsSetting, pushNotificationIdsToPreserve);
            }
        }
    }

    /// <summary>
    /// Adds a local status to the contract notification and handles its XML round trip. The public
    /// parameterless constructor is what XmlSerializer uses to create instances on deserialize.
    /// </summary>
    public class StoredPushNotification : PushNotification
    {
        public StoredPushNotification()
        {
        }

        /// <summary>
        /// Copies only the session id, message and type, and always starts with status Created.
        /// </summary>
        public StoredPushNotification(PushNotification pushNotification)
        {
            SessionId = pushNotification.SessionId;
            Message = pushNotification.Message;
            Type = pushNotification.Type;
            Status = StoredPushNotificationStatus.Created;
        }

        /// <summary>
        /// DataMember applies to data-contract serialization only; the XML round trip in this class
        /// goes through SerializedStatus.
        /// </summary>
        [DataMember]
        internal StoredPushNotificationStatus Status { get; set; }

        // XmlSerializer writes only public members, so Status is carried through this property.
        public int SerializedStatus
        {
            get { return (int)Status; }
            // Any integer read from XML becomes a status by cast.
            set { Status = (StoredPushNotificationStatus)value; }
        }

        public string Serialize()
        {
            var xmlSerializer = new XmlSerializer(this.GetType());
            // StringWriter reports UTF-16, so the stored XML declaration names utf-16 even though
            // it is kept as a string.
            TextWriter writer = new StringWriter();
            xmlSerializer.Serialize(writer, this);
            return writer.ToString();
        }

        public static StoredPushNotification Deserialize(string pushNotification)
        {
            var xmlSerializer = new XmlSerializer(typeof(StoredPushNotification));
            TextReader reader = new StringReader(pushNotification);
            // Malformed XML throws InvalidOperationException. GetStoredPushNotifications catches
            // it and SavePushNotificationIfNeeded does not.
            return (StoredPushNotification)xmlSerializer.Deserialize(reader);
        }
    }
}
