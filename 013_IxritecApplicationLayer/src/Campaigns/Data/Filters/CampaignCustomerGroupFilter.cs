/*
 * Filters campaigns by one customer group. A non-null group is active and narrows the builder to
 * campaigns for that group's business-layer counterpart; null means no filter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Groups;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public class CampaignCustomerGroupFilter : CampaignOneFromManyFilter<CustomerGroup> 
    {
        internal CampaignCustomerGroupFilter(IEnumerable<CustomerGroup> availableValues) : base(
            CampaignFilterType.CustomerGroup, availableValues, GetIsActive, ExecuteSetFilter)
        {
        }
        
        private static bool GetIsActive(CustomerGroup value)
        {
            return value != null;
        }
        
        private static Task ExecuteSetFilter(CampaignCollectionFilterBuilder filter, CustomerGroup value)
        {
            // A null value adds no condition, which matches GetIsActive reporting it as inactive.
            if (value != null)
                filter.FilterCampaignsWhereCustomerGroupIs(value.BlCustomerGroup);
            
            return Task.FromResult(0);
        }
    }
}
