/*
 * Immutable value that describes one campaign filter choice. It holds the application-layer
 * campaign, the filter type, a business-layer period and the matching business-layer campaigns,
 * all set once by the internal constructor.
 */
#region

using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Campaigns;

#endregion

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
	public class CampaignFilterValue
	{
		internal CampaignFilterValue(Campaign value, CampaignFilterType type, BusinessLayer.Campaigns.CampaignPeriod period, IEnumerable<BusinessLayer.Campaigns.Campaign> campaigns)
		{
			Campaign = value;
			Type = type;
			Period = period;
			Campaigns = campaigns;
		}

		public Campaign Campaign { get; private set; }

		public CampaignFilterType Type { get; private set; }

		internal BusinessLayer.Campaigns.CampaignPeriod Period { get; private set; }

		internal IEnumerable<BusinessLayer.Campaigns.Campaign> Campaigns { get; private set; }

		public bool Equals(CampaignFilterValue filterValue)
		{
			// Campaign, Type and Period are compared with the static object.Equals, and a null
			// argument gives false. Campaigns is not compared, so two values that differ only in
			// their campaign list count as equal.
			return filterValue != null && Equals(filterValue.Campaign, Campaign) && Equals(filterValue.Type, Type) && Equals(filterValue.Period, Period);
		}
	}
}
