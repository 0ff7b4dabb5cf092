/*
 * Holds the editable state of the campaign time filter: a displayed-days range, a start date and a
 * set of campaign periods, each paired with a baseline copy. InitializeValues fills both copies
 * from the saved filter settings if any exist, and otherwise from defaults. SetCurrentValue moves
 * the baselines to the current values. WasChanged reports whether any of the three differ from
 * their baselines. The owning filter calls SetCurrentValue after applying, so the baselines track
 * the last applied state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public class CampaignTimePeriodFilterValue
    {
        private CampaignDisplayedDaysType _timeRangeValue;
        private CampaignDisplayedDaysType _timeRangOldeValue;
        private DateTime _dateFromValue;
        private DateTime _dateFromOldValue;
        private IEnumerable<CampaignPeriodType> _periodsValue;
        private IEnumerable<CampaignPeriodType> _periodsOldValue;
        internal CampaignTimePeriodFilterValue()
        {
            InitializeValues();
        }
        internal void InitializeValues()
        {
            // With no saved settings, the range defaults to one day while a customer activity is
            // current and fourteen days otherwise, and all three period types are selected.
            var filterValues = CampaignFilterSettings.Instance.GetSavedFilters();
            if (filterValues!=null)
            {
                _timeRangOldeValue = _timeRangeValue = filterValues.DaysRange;
                // Baseline and current share the same periods sequence until CampaignPeriods is
                // assigned a new one.
                _periodsOldValue = _periodsValue = filterValues.Periods;
            }
            else
            {
                _timeRangOldeValue=_timeRangeValue = ApplicationSessionContext.Instance.CurrentCustomerActivity != null ?
               CampaignDisplayedDaysType.OneDay : CampaignDisplayedDaysType.FourteenDays;
                _periodsOldValue = _periodsValue = new List<CampaignPeriodType>
                 (){CampaignPeriodType.InStorePeriod
                ,CampaignPeriodType.PlanningPeriod,
                 CampaignPeriodType.WHBuyingPeriod };
            }
            // The start date is never restored from saved settings and always resets to today's
            // date with the time part dropped.
            _dateFromOldValue = _dateFromValue = CurrentDateTime.Instance.Get().Date;

        }

        public CampaignDisplayedDaysType TimeRange
        {
            get => _timeRangeValue;
            set
            {
                // The baseline stays the last applied value. Setting the value back to it
                // therefore leaves WasChanged false.
                _timeRangeValue = value;
            }
        }
        public DateTime From
        {
            get => _dateFromValue;
            set
            {
                _dateFromValue = value;
            }
        }

        public IEnumerable<CampaignPeriodType> CampaignPeriods
        {
            get => _periodsValue;
            set
            {
                _periodsValue = value;
            }
        }

        /// <summary>
        /// Periods are copied by reference, so the baseline is the very sequence just applied.
        /// </summary>
        internal void SetCurrentValue()
        {
            _dateFromOldValue = _dateFromValue;
            _timeRangOldeValue = _timeRangeValue;
            _periodsOldValue=_periodsValue;
        }
        internal bool WasChanged
        {
            get
            {
                bool wasChanged = !_dateFromValue.Equals(_dateFromOldValue);
                wasChanged |= !_timeRangeValue.Equals(_timeRangOldeValue);
                // Periods compare as sets from the longer side. For example, old {InStore,
                // Planning} and new {Planning} leaves {InStore}, so true, while a reordering of
                // the same periods gives false.
                wasChanged |= _periodsValue.Count() > _periodsOldValue.Count() ?
               _periodsValue.Except(_periodsOldValue).Any() : _periodsOldValue.Except(_periodsValue).Any();
                return wasChanged;
            }
        }
    }
}
