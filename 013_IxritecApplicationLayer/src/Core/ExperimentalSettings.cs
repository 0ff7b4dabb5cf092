/*
 * Stores the assist campaign condition flag as a string in the "ExperimentalSettings" settings
 * group; it reads as false when nothing is stored.
 */
using System;

namespace Ixritec.ApplicationLayer.Core
{
    public class ExperimentalSettings
    {
        private const string ExperimentalGroupSettings = "ExperimentalSettings";
        private const string AssistCampaignCondition = "AssistCampaignCondition";
        private IApplicationSettings _externalCalendarsApplicationSettings;

        internal ExperimentalSettings(IApplicationSettingsFactory applicationSettingsFactory)
        {
            _externalCalendarsApplicationSettings = applicationSettingsFactory.CreateWithGroup(ExperimentalGroupSettings);
        }

        /// <summary>
        /// The setter writes bool.ToString(), which is "True" or "False", and Convert.ToBoolean
        /// reads that back. A blank or missing value gives false, and stored text that is neither
        /// value makes the getter throw FormatException.
        /// </summary>
        public bool AreAssistCampaignConditionActive
        {
            get
            {
                bool result = false;
                var strVal = _externalCalendarsApplicationSettings.GetSettingAsString(AssistCampaignCondition);
                if (!string.IsNullOrWhiteSpace(strVal))
                {
                    result = Convert.ToBoolean(strVal);
                }
                return result;
            }
            set
            {
                _externalCalendarsApplicationSettings.SetSettingAsString(AssistCampaignCondition, value.ToString());
            }
        }
    }
}
