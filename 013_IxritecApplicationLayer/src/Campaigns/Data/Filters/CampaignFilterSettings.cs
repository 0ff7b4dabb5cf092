/*
 * Saves and restores, per signed-in user, the campaign list's displayed-days range and which
 * period types are selected, using the "CampaignFilterSettings" settings group. Every key ends in
 * "_" plus the current user's internal id, so users on one device keep separate values.
 * SaveFilters writes the days range as its enum name and one "True" or "False" entry for every
 * period type. GetSavedFilters reads these back and returns null unless it finds both a recognised
 * days range and at least one selected period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    internal class CampaignFilterSettings
    {
        #region Constants

        /// <summary>
        /// Prefix of the days-range key; for user id 42 the key becomes
        /// "campaignFilterSetting_daysRange_42".
        /// </summary>
        private const string DaysRangePrefix = "campaignFilterSetting_daysRange";

        #endregion


        #region Globals

        private readonly IApplicationSettings _applicationSettings;

        /// <summary>
        /// Created lazily on the first read of Instance and shared after that.
        /// </summary>
        private static CampaignFilterSettings _instance;

        #endregion


        #region Properties

        internal static CampaignFilterSettings Instance
        {
            get { return _instance ?? (_instance = new CampaignFilterSettings()); }
        }

        #endregion


        #region 'Constructors'

        private CampaignFilterSettings()
        {
            // The session context and its settings factory must be ready by the first read of
            // Instance, because this constructor reads them.
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup("CampaignFilterSettings");
        }

        #endregion


        #region Public methods and operators

        internal void SaveFilters(CampaignDisplayedDaysType daysRange, IEnumerable<CampaignPeriodType> periods)
        {
            // ToString stores the enum member name, and GetDaysRange later matches that name as an
            // exact string.
            _applicationSettings.SetSettingAsString(string.Format("{0}_{1}", DaysRangePrefix, ApplicationSessionContext.Instance.CurrentUser.BlUser.UserInternalId), daysRange.ToString());
            foreach (var periodType in periods)
            {
                _applicationSettings.SetSettingAsString(string.Format("{0}_{1}", periodType, ApplicationSessionContext.Instance.CurrentUser.BlUser.UserInternalId), true.ToString());
            }

            // Period types not in periods are written as "False", so a type deselected since the
            // last save is not read back as selected.
            foreach (var periodType in GetValues<CampaignPeriodType>().Except(periods))
            {
                _applicationSettings.SetSettingAsString(string.Format("{0}_{1}", periodType, ApplicationSessionContext.Instance.CurrentUser.BlUser.UserInternalId), false.ToString());
            }
        }

        internal CampaignFilterSettingsValue GetSavedFilters()
        {
            CampaignFilterSettingsValue savedFilters = null;

            // A missing or unrecognised stored value yields null here, which makes the whole
            // method return null.
            var daysRange = GetDaysRange(_applicationSettings.GetSettingAsString(string.Format("{0}_{1}", DaysRangePrefix, ApplicationSessionContext.Instance.CurrentUser.BlUser.UserInternalId)));

            var periods = new List<CampaignPeriodType>();
            foreach (var periodType in GetValues<CampaignPeriodType>())
            {
                string periodsSetting = _applicationSettings.GetSettingAsString($"{periodType}_{ApplicationSessionContext.Instance.CurrentUser.BlUser.UserInternalId}");
                // Only an exact "True", as written by bool.ToString in SaveFilters, counts;
                // "False", a missing entry or any other text leaves the period out.
                if (periodsSetting == true.ToString())
                    periods.Add(periodType);
            }

            if (daysRange.HasValue && periods.Count > 0)
            {
                savedFilters = new CampaignFilterSettingsValue(daysRange.Value, periods);
            }

            return savedFilters;
        }

        #endregion


        #region Utilities

        /// <summary>
        /// Maps a stored enum name to its value by exact, case-sensitive match; null or any text
        /// not listed below returns null.
        /// </summary>
        private CampaignDisplayedDaysType? GetDaysRange(string daysRangeSetting)
        {
            CampaignDisplayedDaysType? daysRange = null;

            switch (daysRangeSetting)
            {
                case "OneDay":
                    daysRange = CampaignDisplayedDaysType.OneDay;
                    break;
                case "TwoDays":
                    daysRange = CampaignDisplayedDaysType.TwoDays;
                    break;
                case "ThreeDays":
                    daysRange = CampaignDisplayedDaysType.ThreeDays;
                    break;
                case "FourDays":
                    daysRange = CampaignDisplayedDaysType.FourDays;
                    break;
                case "FiveDays":
                    daysRange = CampaignDisplayedDaysType.FiveDays;
                    break;
                case "SixDays":
                    daysRange = CampaignDisplayedDaysType.SixDays;
                    break;
                case "SevenDays":
                    daysRange = CampaignDisplayedDaysType.SevenDays;
                    break;
                case "FourteenDays":
                    daysRange = CampaignDisplayedDaysType.FourteenDays;
                    break;
                case "TwentyOneDays":
                    daysRange = CampaignDisplayedDaysType.TwentyOneDays;
                    break;
                case "TwentyEightDays":
                    daysRange = CampaignDisplayedDaysType.TwentyEightDays;
                    break;
                case "TwentyNineDays":
                    daysRange = CampaignDisplayedDaysType.TwentyNineDays;
                    break;
                case "ThirtyDays":
                    daysRange = CampaignDisplayedDaysType.ThirtyDays;
                    break;
                case "ThirtyOneDays":
                    daysRange = CampaignDisplayedDaysType.ThirtyOneDays;
                    break;
            }

            return daysRange;
        }

        private IEnumerable<T> GetValues<T>()
        {
            // Yields every declared member of enum T, so that save and load both cover all period
            // types.
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        #endregion
    }
}
