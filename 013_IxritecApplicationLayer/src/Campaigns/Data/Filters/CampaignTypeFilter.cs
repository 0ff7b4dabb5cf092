/*
 * Single-choice campaign filter over codelist items: active once an item is chosen, and applying
 * it restricts campaigns to that item's business-layer campaign type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public class CampaignTypeFilter : CampaignOneFromManyFilter<CodelistItem>
    {
        public CampaignTypeFilter(IEnumerable<CodelistItem> availableValues)
            : base(CampaignFilterType.CampaignType, availableValues, GetIsActive, ExecuteSetFilter)
        {
        }

        private static bool GetIsActive(CodelistItem value)
        {
            return value != null;
        }

        private static Task ExecuteSetFilter(CampaignCollectionFilterBuilder filter, CodelistItem value)
        {
            // The base calls this only when the value is non-null, so this guard matters only for
            // direct callers.
            if (value != null)
            {
                filter.FilterCampaignsWhereCampaignTypeIs(value.BlCodelistItem);
            }
            return Task.FromResult(0);
        }
    }
}
