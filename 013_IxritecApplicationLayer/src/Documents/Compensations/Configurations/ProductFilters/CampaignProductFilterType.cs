/*
 * Supplies the campaign product filter: the configured parameter text becomes a campaign period,
 * and that period together with the customer builds the compensated filter. No compensation-side
 * filter is offered, so that method returns null.
 */
using System;
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
    internal class CampaignProductFilterType : ConfigurationProductFilterType
    {
        internal CampaignProductFilterType() : base("Campaign")
        {
        }

        internal override CompensatedProductFilter GetCompensatedFilter(string filterParameter, Customer customer, SalesTeam salesTeam)
        {
            // The period comes from the configuration parameter; the customer is passed on to the
            // filter as it stands.
            CampaignPeriod selectedPeriod = ParametertoCampaignPeriod(filterParameter);
            return new CompensatedCampaignProductFilter(customer, selectedPeriod);
        }

        internal override CompensationProductFilter GetCompensationFilter(string filterParameter, Customer customer, SalesTeam salesTeam)
        {
            return null;
        }

        /// <summary>
        /// Maps the parameter to a period by case-insensitive comparison under the current culture.
        /// Null, empty or unrecognised text falls back to InStore, so "planning" gives Planning and
        /// "Weekly" gives InStore.
        /// </summary>
        private CampaignPeriod ParametertoCampaignPeriod(string filterParameter)
        {
            // InStore stays in place whenever none of the three names below matches.
            CampaignPeriod campaignPeriod = CampaignPeriod.InStore;
            if(!string.IsNullOrEmpty(filterParameter))
            {
                if(filterParameter.Equals("InStore", StringComparison.CurrentCultureIgnoreCase))
                {
                    campaignPeriod = CampaignPeriod.InStore;
                }
                else
                {
                    if(filterParameter.Equals("Planning", StringComparison.CurrentCultureIgnoreCase))
                    {
                        campaignPeriod = CampaignPeriod.Planning;
                    }
                    else
                    {
                        if(filterParameter.Equals("WholesalerBuying", StringComparison.CurrentCultureIgnoreCase))
                        {
                            campaignPeriod = CampaignPeriod.WholesalerBuying;
                        }
                    }
                }
            }
            return campaignPeriod;
        }
    }
}
