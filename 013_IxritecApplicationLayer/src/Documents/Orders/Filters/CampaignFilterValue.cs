/*
 * Holds one selectable entry of the campaign filter: its kind, the campaign period it was built
 * for, the customer campaigns loaded for that period, and the single campaign for per-campaign
 * entries.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    public class CampaignFilterValue
    {
        /// <summary>
        /// For the All entry the campaign is null, and Campaigns carries every matching campaign.
        /// </summary>
        internal CampaignFilterValue(Ixritec.ApplicationLayer.Campaigns.Campaign value, CampaignFilterType type, CampaignPeriod period, IEnumerable<Ixritec.BusinessLayer.Campaigns.Campaign> campaigns)
        {
            Campaign = value;
            Type = type;
            Period = period;
            Campaigns = campaigns;
        }

        public Ixritec.ApplicationLayer.Campaigns.Campaign Campaign { get; private set; }

        public CampaignFilterType Type { get; private set; }

        internal CampaignPeriod Period { get; private set; }

        internal IEnumerable<Ixritec.BusinessLayer.Campaigns.Campaign> Campaigns { get; private set; }

        /// <summary>
        /// Uses the static object.Equals, so two null campaigns (All entries) match. Campaigns is
        /// left out, so entries built from different loads still compare equal when campaign, type
        /// and period agree.
        /// </summary>
        public bool Equals(CampaignFilterValue filterValue)
        {
            return filterValue != null && Equals(filterValue.Campaign, Campaign) && Equals(filterValue.Type, Type) && Equals(filterValue.Period, Period);
        }
    }
}
