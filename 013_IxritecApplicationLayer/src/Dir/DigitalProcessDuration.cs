/*
 * Records, per monitoring answer id, when digital processing started and ended and with which HTTP
 * status it ended. The values are strings in the application settings, under keys built from the
 * id. SetStart clears all three values before writing the start, so a new run never shows the end
 * or status of an earlier one; SetEnd then adds the end and, if given, the status. The getters
 * parse the strings back and return null when a value is missing or does not parse.
 */
using System;
using System.Globalization;
using System.Net;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Dir
{
    /// <summary>
    /// Start, end and end status of the digital (photo recognition) processing of a monitoring
    /// answer, kept in the application settings so they outlive the process.
    /// </summary>
    public class DigitalProcessDuration
    {
        /// <summary>
        /// Each key takes the id through {0}, so id 42 gives "DigitalProcessStart_42". A null id
        /// formats as an empty string, giving "DigitalProcessStart_".
        /// </summary>
        private const string StartKey = "DigitalProcessStart_{0}";
        private const string EndKey = "DigitalProcessEnd_{0}";
        private const string EndStatusCodeKey = "DigitalProcessEndStatusCode_{0}";
        private static DigitalProcessDuration _instance;

        /// <summary>
        /// Created on first read and kept for the process.
        /// </summary>
        public static DigitalProcessDuration Instance => _instance ?? (_instance = new DigitalProcessDuration());

        /// <summary>
        /// The factory is asked on each read, so SetStart and SetEnd take one result into a local
        /// and use it for all their writes.
        /// </summary>
        private static IApplicationSettings Settings => ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();

        internal void SetStart(int? monitoringAnswerInternalId)
        {
            var settings = Settings;
            // .Value throws InvalidOperationException on a null id, so SetStart, unlike the other
            // methods, needs an id.
            Discard(settings, monitoringAnswerInternalId.Value);
            // Written in round-trip format with the local offset, which GetDateTime reads back as
            // a local time through RoundtripKind.
            settings.SetSettingAsString(string.Format(StartKey, monitoringAnswerInternalId), DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
        }

        internal void SetEnd(int? monitoringAnswerInternalId, HttpStatusCode? endStatusCode = null)
        {
            var settings = Settings;
            settings.SetSettingAsString(string.Format(EndKey, monitoringAnswerInternalId), DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
            if (endStatusCode.HasValue)
            {
                // Stored as its number, so NotFound is kept as "404". Without a status, no status
                // key is written here.
                settings.SetSettingAsString(string.Format(EndStatusCodeKey, monitoringAnswerInternalId), ((int)endStatusCode.Value).ToString(CultureInfo.InvariantCulture));
            }
        }

        internal DateTime? GetStart(int? monitoringAnswerInternalId)
        {
            return GetDateTime(string.Format(StartKey, monitoringAnswerInternalId));
        }

        internal DateTime? GetEnd(int? monitoringAnswerInternalId)
        {
            return GetDateTime(string.Format(EndKey, monitoringAnswerInternalId));
        }

        internal HttpStatusCode? GetEndStatusCode(int? monitoringAnswerInternalId)
        {
            var value = Settings.GetSettingAsString(string.Format(EndStatusCodeKey, monitoringAnswerInternalId));
            // Any integer is accepted and cast, even one with no named HttpStatusCode member.
            // Missing or non-numeric text gives null.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int code) ? (HttpStatusCode?)code : null;
        }

        internal void Discard(int monitoringAnswerInternalId)
        {
            Discard(Settings, monitoringAnswerInternalId);
        }

        /// <summary>
        /// Public and static so code holding its own settings object can clear an answer's three
        /// keys without the singleton.
        /// </summary>
        public static void Discard(IApplicationSettings applicationSettings, int monitoringAnswerInternalId)
        {
            applicationSettings.DiscardSetting(string.Format(StartKey, monitoringAnswerInternalId));
            applicationSettings.DiscardSetting(string.Format(EndKey, monitoringAnswerInternalId));
            applicationSettings.DiscardSetting(string.Format(EndStatusCodeKey, monitoringAnswerInternalId));
        }

        private static DateTime? GetDateTime(string key)
        {
            var value = Settings.GetSettingAsString(key);
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime dateTime) ? dateTime : (DateTime?)null;
        }
    }
}
