/*
 * A single-select filter over campaigns for a customer, or over all campaigns of the current user
 * when no customer is given. Available values are loaded once at construction from campaigns whose
 * period intersects the given period at the current time. These are listed after a leading All
 * entry that carries the whole collection. Applying All restricts to products in any of those
 * campaigns, and applying a single entry restricts to products in that campaign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Users;
using CurrentDateTime = Ixritec.ApplicationLayer.Core.CurrentDateTime;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public class HistoricalMonitoringCampaignProductFilter : HistoricalMonitoringProductOneFromManyFilter<CampaignFilterValue>
	{
		internal HistoricalMonitoringCampaignProductFilter(Customer customer, CampaignPeriod campaignPeriod)
			: base(HistoricalMonitoringProductFilterType.Campaign, GetAvailableValues(customer, campaignPeriod), GetIsActive, ExecuteSetFilter)
		{
		}

		internal override bool HasAvailableItems => AvailableValues.Any();

		private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, CampaignFilterValue campaignFilterValue)
		{
			// Both branches pass the current time and the entry's period, so the restriction is
			// evaluated at the moment the filter is applied, not when the values were loaded.
			if (campaignFilterValue.Type == CampaignFilterType.All)
			{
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
		/// Null is the cleared state; every loaded entry, including All, counts as active.
		/// </summary>
		private static bool GetIsActive(CampaignFilterValue campaign)
		{
			return campaign != null;
		}

		private static IEnumerable<CampaignFilterValue> GetAvailableValues(Customer customer, CampaignPeriod campaignPeriod)
		{
			var currentUser = ApplicationSessionContext.Instance.CurrentUser.BlUser;

			var campaignFilterValues = new List<CampaignFilterValue>();
			var campaignCollectionFilterBuilder = new CampaignCollectionFilterBuilder();
			// Without a customer, a new CampaignCollection for the current user is loaded instead.
			var campaignCollection = customer != null ? customer.GetCampaigns(currentUser) : new CampaignCollection(currentUser);

			campaignCollectionFilterBuilder.FilterCampaignsWherePeriodIntersects(
				new List<CampaignPeriod> { campaignPeriod },
				CurrentDateTime.Instance.Get(),
				CurrentDateTime.Instance.Get()
			);
			campaignCollection.LoadItems(campaignCollectionFilterBuilder);

			// When no campaign matches, the list stays empty, so HasAvailableItems is false and no
			// All entry appears.
			if (campaignCollection.Count > 0)
			{
				campaignFilterValues.Add(new CampaignFilterValue(null, CampaignFilterType.All, campaignPeriod, campaignCollection));
				foreach (var campaign in campaignCollection)
				{
					campaignFilterValues.Add(new CampaignFilterValue(new ApplicationLayer.Campaigns.Campaign(campaign), CampaignFilterType.Campaign, campaignPeriod, campaignCollection));
				}
			}

			return campaignFilterValues;
		}
	}
}
