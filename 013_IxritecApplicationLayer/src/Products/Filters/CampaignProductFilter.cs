/*
 * Builds the campaign product filter. At construction it loads the campaigns for the current user,
 * optionally limited to a customer, whose period intersects the requested one at the current
 * moment. It turns these into choices: one "all campaigns" entry followed by one entry per
 * campaign. When a choice is applied, it filters the products to campaign products valid at the
 * current date and period, for any campaign or for the chosen one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
        public class CampaignProductFilter : ProductOneFromManyFilter<CampaignFilterValue>
        {
                #region C''tor

                /// <summary>
                /// The available values are computed once, here. Campaigns that start or end later
                /// are not picked up until a new filter is constructed.
                /// </summary>
                internal CampaignProductFilter(Customer customer, CampaignPeriod campaignPeriod)
                        : base(ProductFilterType.Campaign, GetAvailableValues(customer, campaignPeriod), GetIsActive, ExecuteSetFilter)
                {
                }

                #endregion

                #region Properties

                internal override Boolean HasAvailableItems
                {
                        get { return AvailableValues.Any(); }
                }

                #endregion

                #region Private methods

                private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, CampaignFilterValue campaignFilterValue)
                {
                        if (campaignFilterValue.Type == CampaignFilterType.All)
                        {
                                // The "All" entry carries no campaign, so products are filtered
                                // across every campaign for the stored period.
                                filter.FilterProductsInCampaignsWithSpecificDate(CurrentDateTime.Instance.Get(), campaignFilterValue.Period);
                        }
                        else // CampaignFilterType.Campaign
                        {
                                // Only entries built by GetAvailableValues reach this branch, and
                                // each of them has a non-null Campaign.
                                filter.FilterProductsInCampaignWithSpecificDate(campaignFilterValue.Campaign.BlCampaign, CurrentDateTime.Instance.Get(), campaignFilterValue.Period);
                        }

                        return Task.FromResult(0);
                }

                private static Boolean GetIsActive(CampaignFilterValue campaign)
                {
                        return (campaign != null);
                }

                private static IEnumerable<CampaignFilterValue> GetAvailableValues(Customer customer, CampaignPeriod campaignPeriod)
                {
                        // This needs a current user in the session context, because campaign
                        // visibility is resolved for that user.
                        var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;

                        var campaignFilterValues = new List<CampaignFilterValue>();
                        var campaignFilter = new CampaignCollectionFilterBuilder();
                        // Without a customer, the collection covers the user's campaigns in
                        // general instead of the campaigns of one customer.
                        var campaigns = (customer != null) ? customer.GetCampaigns(user) : new CampaignCollection(user);

                        // The requested period is passed as a one-item list, and the current
                        // moment is used as both the start and the end of the time range.
                        campaignFilter.FilterCampaignsWherePeriodIntersects(new List<CampaignPeriod> {campaignPeriod}, CurrentDateTime.Instance.Get(), CurrentDateTime.Instance.Get());
                        campaigns.LoadItems(campaignFilter);

                        // If no campaign matches, the list stays empty, even without the "All"
                        // entry, so HasAvailableItems turns false. With two matching campaigns the
                        // list has three entries: "All", then each campaign in load order.
                        if (campaigns.Count > 0)
                        {
                                campaignFilterValues.Add(new CampaignFilterValue(null, CampaignFilterType.All, campaignPeriod));
                                foreach (var campaignBl in campaigns)
                                {
                                        campaignFilterValues.Add(new CampaignFilterValue(new Campaigns.Campaign(campaignBl), CampaignFilterType.Campaign, campaignPeriod));
                                }
                        }

                        return campaignFilterValues;
                }

                #endregion
        }
}
