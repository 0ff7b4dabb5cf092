/*
 * Records whether external calendars are active as a string in the "ExternalCalendarSettings"
 * settings group, and raises an event when external calendars fail.
 */
using System;

namespace Ixritec.ApplicationLayer.Core
{
    public class ExternalCalendarSettings
    {
        private const string ExtCalendarSettingsGroup = "ExternalCalendarSettings";
        private const string AreExtCalendarsActiveSettingFlag= "AreExternalCalendarsActive";
        private IApplicationSettings _externalCalendarsApplicationSettings;


        internal ExternalCalendarSettings(IApplicationSettingsFactory applicationSettingsFactory)
        {
            _externalCalendarsApplicationSettings = applicationSettingsFactory.CreateWithGroup(ExtCalendarSettingsGroup);
        }

        public bool AreExternalCalendarsActive
        {
            get
            {
                // Nothing stored means active, so the default is true. Stored text is parsed with
                // Convert.ToBoolean; "True" and "False", as written by the setter, are accepted,
                // and any other text throws FormatException.
                bool result = true;
                var strVal = _externalCalendarsApplicationSettings.GetSettingAsString(AreExtCalendarsActiveSettingFlag);
                if (!string.IsNullOrWhiteSpace(strVal))
                {
                    result = Convert.ToBoolean(strVal);
                }
                return result;
            }
            set
            {
                _externalCalendarsApplicationSettings.SetSettingAsString(AreExtCalendarsActiveSettingFlag, value.ToString());
            }
        }

        internal event EventHandler ExternalCalendarsFailed;

        /// <summary>
        /// Raises ExternalCalendarsFailed with this object as sender; with no subscribers it does
        /// nothing.
        /// </summary>
        internal void OnExternalCalendarsFailed()
        {
            ExternalCalendarsFailed?.Invoke(this, EventArgs.Empty);
        }
    }
}
