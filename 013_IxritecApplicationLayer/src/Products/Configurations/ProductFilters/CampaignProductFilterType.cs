/*
 * Builds a campaign filter for the given customer from the "Campaign" entry. The entry's text
 * parameter is first turned into a business-layer campaign period, and both are then handed to
 * CampaignProductFilter.
 */
using BlCampaignPeriod = Ixritec.BusinessLayer.Campaigns.CampaignPeriod;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using System;

namespace Ixritec.ApplicationLayer.Products.Configurations.ProductFilters
{
    internal class CampaignProductFilterType : ConfigurationProductFilterType
    {
        internal CampaignProductFilterType()
        : base("Campaign")
        {
        }

        /// <summary>
        /// Only the parameter and the customer are used; the sales teams are ignored.
        /// </summary>
        internal override ProductFilter GetFilter(string filterParameter, Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            var campaignPeriod = ParametertoCampaignPeriod(filterParameter);

            return new CampaignProductFilter(customer, campaignPeriod);
        }

        /// <summary>
        /// Compares the parameter case-insensitively under the current culture against three period
        /// names. Null, empty or unmatched text keeps the InStore default, so "planning" yields
        /// Planning while "Plan" or null yields InStore.
        /// </summary>
        private BlCampaignPeriod ParametertoCampaignPeriod(string filterParameter)
        {
            var campaignPeriod = BlCampaignPeriod.InStore;

            if (!String.IsNullOrEmpty(filterParameter))
            {
                if (filterParameter.Equals("InStore", StringComparison.CurrentCultureIgnoreCase))
                {
                    campaignPeriod = BlCampaignPeriod.InStore;
                }
                else if (filterParameter.Equals("Planning", StringComparison.CurrentCultureIgnoreCase))
                {
                    campaignPeriod = BlCampaignPeriod.Planning;
                }
                else if (filterParameter.Equals("WholesalerBuying", StringComparison.CurrentCultureIgnoreCase))
                {
                    campaignPeriod = BlCampaignPeriod.WholesalerBuying;
                }
            }
            return campaignPeriod;
        }
    }
}
