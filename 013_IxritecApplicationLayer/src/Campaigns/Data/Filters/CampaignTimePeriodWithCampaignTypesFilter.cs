/*
 * Campaign filter on time window and period kinds, always active. Applying it with a builder keeps
 * campaigns whose selected periods intersect the window starting at From, which spans TimeRange
 * days. It then marks the values as applied and saves the range and periods, so a new instance
 * restores them. Clearing reloads saved or default values and resets the baselines with them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public class CampaignTimePeriodWithCampaignTypesFilter : CampaignFilter
    {
        private readonly CampaignTimePeriodFilterValue _value;

        internal CampaignTimePeriodWithCampaignTypesFilter(IEnumerable<CampaignPeriodType> availableValues)
        {
            _value = new CampaignTimePeriodFilterValue();
            AvailableValues = availableValues;
        }
        public CampaignTimePeriodFilterValue Value => _value;
        public IEnumerable<CampaignPeriodType> AvailableValues { get; set; }

        public override CampaignFilterType Type => CampaignFilterType.TimePeriodAndCampaignPeriod;

        public override bool IsActive => true;

        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// InitializeValues sets baselines equal to the reloaded values, so WasChanged reads false
        /// right after clearing.
        /// </summary>
        public override void ClearValue()
        {
            Value.InitializeValues();
        }

        internal override bool WasChanged => Value.WasChanged;

        internal override Task<bool> SetFilter(CampaignCollectionFilterBuilder filter)
        {
            if (filter != null)
            {
                // The end date is inclusive: a TimeRange whose integer value is 14 gives an end
                // date 13 days after From.
                filter.FilterCampaignsWherePeriodIntersects(ConvertToCampaignPeriods(Value.CampaignPeriods), Value.From, Value.From.AddDays((int)Value.TimeRange - 1));
                Value.SetCurrentValue();
                // Saving happens only after applying, so unapplied edits are not persisted.
                CampaignFilterSettings.Instance.SaveFilters(Value.TimeRange, Value.CampaignPeriods);
            }

            // Returns false even when the builder was filtered.
            return Task.FromResult(false);
        }

        private IEnumerable<CampaignPeriod> ConvertToCampaignPeriods(IEnumerable<CampaignPeriodType> campaignPeriodTypes)
        {
            var campaignPeriods = new List<CampaignPeriod>();

            foreach (var campaignType in campaignPeriodTypes)
            {
                // Period types other than the three listed add nothing, so an empty or unmatched
                // selection passes an empty period list.
                switch (campaignType)
                {
                    case CampaignPeriodType.InStorePeriod:
                        campaignPeriods.Add(CampaignPeriod.InStore);
                        break;
                    case CampaignPeriodType.PlanningPeriod:
                        campaignPeriods.Add(CampaignPeriod.Planning);
                        break;
                    case CampaignPeriodType.WHBuyingPeriod:
                        campaignPeriods.Add(CampaignPeriod.WholesalerBuying);
                        break;
                }

            }
            return campaignPeriods;
        }
    }
}
