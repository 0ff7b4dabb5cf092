/*
 * Builds the campaign choice for compensation product filtering. At construction it loads the
 * campaigns visible to the current session user, either through the given customer or, when
 * customer is null, through a CampaignCollection for that user. It filters them by the given
 * period with the current time as both bounds and turns them into selectable values. When a value
 * is chosen, the base SetFilter passes it to ExecuteSetFilter, which narrows the product builder
 * to all loaded campaigns or to a single one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using CurrentDateTime = Ixritec.ApplicationLayer.Core.CurrentDateTime;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class CompensatedCampaignProductFilter : CompensatedProductOneFromManyFilter<CampaignFilterValue>
    {
        internal CompensatedCampaignProductFilter(Customer customer, CampaignPeriod campaignPeriod)
            : base(
                CompensatedProductFilterType.Campaign,
                GetAvailableValues(customer, campaignPeriod),
                GetIsActive,
                ExecuteSetFilter)
        {
            
        }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter,
            CampaignFilterValue campaignFilterValue)
        {
            // The All value carries the whole loaded collection and no campaign, so it filters by
            // date and period and then by that collection. Every other type must carry a Campaign,
            // because the else branch dereferences it.
            if (campaignFilterValue.Type == CampaignFilterType.All)
            {
                filter.FilterProductsInCampaignsWithSpecificDate(CurrentDateTime.Instance.Get(),
                    campaignFilterValue.Period);
                filter.FilterProductsFromCampaings(campaignFilterValue.Campaigns);
            }
            else
            {
                filter.FilterProductsInCampaignWithSpecificDate(campaignFilterValue.Campaign.BlCampaign,
                    CurrentDateTime.Instance.Get(), campaignFilterValue.Period);
            }

            return Task.FromResult(0);
        }

        private static bool GetIsActive(CampaignFilterValue campaign)
        {
            return campaign != null;
        }

        private static IEnumerable<CampaignFilterValue> GetAvailableValues(Customer customer, CampaignPeriod campaignPeriod)
        {
            // This reads the user from the session singleton, so a current user must exist before
            // the filter is constructed.
            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            var result = new List<CampaignFilterValue>();

            var filterBuilder = new CampaignCollectionFilterBuilder();
            var campaignCollection = customer != null
                ? customer.GetCampaigns(user)
                : new CampaignCollection(user);
            // The current time is read twice and passed as both bounds, so the window is a single
            // instant. The period is wrapped in a one-item list because the builder takes a list.
            filterBuilder.FilterCampaignsWherePeriodIntersects(new List<CampaignPeriod>() { campaignPeriod },
                CurrentDateTime.Instance.Get(), CurrentDateTime.Instance.Get());
            campaignCollection.LoadItems(filterBuilder);

            // With no campaigns the result stays empty, no All entry is offered, and
            // HasAvailableItems is false. Example: three loaded campaigns give four values, All
            // first and then one per campaign in collection order.
            if (campaignCollection.Count > 0)
            {
                result.Add(new CampaignFilterValue(null, CampaignFilterType.All, campaignPeriod, campaignCollection));

                foreach (var blCampaign in campaignCollection)
                {
                    result.Add(new CampaignFilterValue(new Ixritec.ApplicationLayer.Campaigns.Campaign(blCampaign), CampaignFilterType.Campaign,
                        campaignPeriod, campaignCollection));
                }
            }

            return result;
        }
    }
}
