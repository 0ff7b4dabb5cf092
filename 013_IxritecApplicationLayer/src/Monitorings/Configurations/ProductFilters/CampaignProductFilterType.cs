/*
 * Provides one campaign product filter for the given customer, with the campaign period read from
 * the filter parameter. Both methods parse the parameter the same way and differ only in the
 * filter class they build. The sales team and questions are not used.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    internal class CampaignProductFilterType : ConfigurationProductFilterType
    {
        internal CampaignProductFilterType() : base("Campaign")
        {
        }

        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter, Customer customer, SalesTeam salesTeam,
            IEnumerable<MonitoringQuestion> questions)
        {
            CampaignPeriod campaignPeriod = ParametertoCampaignPeriod(filterParameter);

            EditableMonitoringProductFilter filter =
                new EditableMonitoringCampaignProductFilter(customer, campaignPeriod);
            // Always exactly one filter, whatever period was chosen.
            return new List<EditableMonitoringProductFilter> { filter };
        }

        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter, Customer customer,
            SalesTeam salesTeam, IEnumerable<MonitoringQuestion> questions)
        {
            CampaignPeriod campaignPeriod = ParametertoCampaignPeriod(filterParameter);

            HistoricalMonitoringProductFilter filter =
                new HistoricalMonitoringCampaignProductFilter(customer, campaignPeriod);

            return new List<HistoricalMonitoringProductFilter> { filter };
        }

        /// <summary>
        /// Maps the parameter to a period by comparing it, case-insensitively under the current
        /// culture, against three names. For example, "planning" gives Planning and
        /// "WHOLESALERBUYING" gives WholesalerBuying. Null, blank or unknown text such as "Plan"
        /// gives InStore, so no input throws.
        /// </summary>
        private CampaignPeriod ParametertoCampaignPeriod(string filterParameter)
        {
            // InStore is the default and covers null, whitespace and unrecognised values.
            CampaignPeriod campaignPeriod = CampaignPeriod.InStore;

            if (!string.IsNullOrWhiteSpace(filterParameter))
            {
                if (filterParameter.Equals("InStore",StringComparison.CurrentCultureIgnoreCase))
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
