/*
 * Offers a choice of campaigns for filtering monitoring products. The choices are loaded once, at
 * construction, from campaigns whose period intersects the given period at the current date. The
 * first choice stands for all of those campaigns, and each further choice stands for a single
 * campaign. Applying a choice narrows the product filter builder by campaign and by date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Users;
using Campaign = Ixritec.ApplicationLayer.Campaigns.Campaign;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringCampaignProductFilter : EditableMonitoringProductOneFromManyFilter<CampaignFilterValue>
    {
        internal EditableMonitoringCampaignProductFilter(Customer customer, CampaignPeriod campaignPeriod)
            : base(EditableMonitoringProductFilterType.Campaign, GetAvailableValues(customer, campaignPeriod), GetIsActive, ExecuteSetFilter)
        {

        }

        /// <summary>
        /// False when no campaigns matched, because GetAvailableValues then returns an empty list.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// The "All" entry has a null Campaign, so it takes the first branch and never dereferences
        /// it. A per-campaign entry takes the else branch and filters by its own business campaign.
        /// </summary>
        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, CampaignFilterValue campaignFilterValue)
        {
            if (campaignFilterValue.Type == CampaignFilterType.All)
            {
                // For "All", two conditions are added: a date and period restriction, and a
                // restriction to exactly the campaigns loaded when the values were built.
                filter.FilterProductsInCampaignsWithSpecificDate(CurrentDateTime.Instance.Get(), campaignFilterValue.Period);
                filter.FilterProductsInCampaigns(campaignFilterValue.Campaigns);
            }
            else
            {
                filter.FilterProductsInCampaignWithSpecificDate(campaignFilterValue.Campaign.BlCampaign, CurrentDateTime.Instance.Get(), campaignFilterValue.Period);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Any non-null value, including the "All" entry, makes the filter active.
        /// </summary>
        private static bool GetIsActive(CampaignFilterValue campaign)
        {
            return campaign is object;
        }

        /// <summary>
        /// Reads the current user from the session context, so a user must be signed in before this
        /// filter is built.
        /// </summary>
        private static IEnumerable<CampaignFilterValue> GetAvailableValues(Customer customer, CampaignPeriod campaignPeriod)
        {
            User contextUser = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            List<CampaignFilterValue> availableValues = new List<CampaignFilterValue>();
            CampaignCollectionFilterBuilder filterBuilder = new CampaignCollectionFilterBuilder();

            // Without a customer, an unscoped campaign collection for the user is used instead of
            // the customer's campaigns.
            BusinessLayer.Campaigns.CampaignCollection campaignCollection = customer is object ? customer.GetCampaigns(contextUser) : new BusinessLayer.Campaigns.CampaignCollection(contextUser);
            // The current date is passed as both date arguments, so campaigns are matched at
            // today's date against the single given period.
            filterBuilder.FilterCampaignsWherePeriodIntersects(new List<CampaignPeriod> { campaignPeriod }, CurrentDateTime.Instance.Get(), CurrentDateTime.Instance.Get());
            campaignCollection.LoadItems(filterBuilder);

            // For example, with three matching campaigns this yields four values: "All" followed
            // by three single-campaign entries, all sharing the same collection. With zero
            // matching campaigns the list stays empty.
            if (campaignCollection.Count > 0)
            {
                availableValues.Add(new CampaignFilterValue(null, CampaignFilterType.All, campaignPeriod, campaignCollection));
                foreach (BusinessLayer.Campaigns.Campaign businessCampaign in campaignCollection)
                {
                    availableValues.Add(new CampaignFilterValue(new Campaign(businessCampaign), CampaignFilterType.Campaign, campaignPeriod, campaignCollection));
                }
            }
            return availableValues;
        }
    }
}
