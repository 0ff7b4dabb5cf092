/*
 * Holds campaign filter choices and compares them with saved campaign filter settings. The
 * parameterless constructor presets DisplayedDay to FourteenDays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Campaigns.Data;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CampaignFilterValue
    {
        [ParameterlessConstructor]
        internal CampaignFilterValue()
        {
            DisplayedDay = CampaignDisplayedDaysType.FourteenDays;
        }

        public DateTime? DateFrom { get; set; }
        public CampaignDisplayedDaysType DisplayedDay { get; set; }
        public List<CampaignPeriodType> PeriodTypes { get; set; }
        public CodelistItem CampaignType { get; set; }

        internal bool Equals(SerializedCampaignsFilterSettings filterValue)
        {
            // The two-argument calls use the static object.Equals, so two nulls match and a null
            // CampaignType compares as a null id. EqualsPeriods reports a difference, hence the
            // negation.
            return filterValue != null && Equals(filterValue.From, DateFrom) && Equals(filterValue.TimeRange, DisplayedDay) &&
                   Equals(filterValue.CampaignTypeId, CampaignType?.CodelistItemInternalId) &&
                   !EqualsPeriods(filterValue.CampaignPeriodTypes);
        }

        private bool EqualsPeriods(List<CampaignPeriodType> periods)
        {
            // Returns true when either list holds a value the other lacks, ignoring order and
            // duplicates: {A, B} against {B, A, A} gives false. Both lists must be non-null,
            // because Except throws on null.
            return PeriodTypes.Except(periods).Any() || periods.Except(PeriodTypes).Any();
        }
    }
}
