/*
 * Turns a configuration parameter into a campaign period and builds a campaign product filter for
 * the order draft being edited. GetFilter converts the parameter through
 * ParametertoCampaignPeriod, then hands the period and the draft's business-layer order draft to
 * the filter.
 */
using System;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;
using CampaignProductFilter = Ixritec.ApplicationLayer.Documents.Orders.Filters.CampaignProductFilter;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    internal class CampaignProductFilterType : ConfigurationProductFilterType
    {
        internal CampaignProductFilterType()
            : base("Campaign")
        {
        }

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            CampaignPeriod campaignPeriod = ParametertoCampaignPeriod(filterParameter);

            return new CampaignProductFilter(editableOrderDraft.BlOrderDraft, campaignPeriod);
        }

        /// <summary>
        /// Compares the parameter with three period names, ignoring case under the current culture.
        /// For example "planning" yields Planning and "WHOLESALERBUYING" yields WholesalerBuying,
        /// while null, empty or unmatched text yields InStore.
        /// </summary>
        private CampaignPeriod ParametertoCampaignPeriod(string filterParameter)
        {
            // InStore is the default, so it is what comes back when no branch below matches.
            CampaignPeriod campaignPeriod = CampaignPeriod.InStore;
            if (!String.IsNullOrEmpty(filterParameter))
            {
                if (filterParameter.Equals("InStore", StringComparison.CurrentCultureIgnoreCase))
                {
                    campaignPeriod = CampaignPeriod.InStore;
                }
                else if (filterParameter.Equals("Planning", StringComparison.CurrentCultureIgnoreCase))
                {
                    campaignPeriod = CampaignPeriod.Planning;
                }
                else if (filterParameter.Equals("WholesalerBuying", StringComparison.CurrentCultureIgnoreCase))
                {
                    campaignPeriod = CampaignPeriod.WholesalerBuying;
                }
            }
            return campaignPeriod;
        }
    }
}
