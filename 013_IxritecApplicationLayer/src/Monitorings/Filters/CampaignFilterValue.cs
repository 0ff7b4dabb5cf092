/*
 * Holds one selectable campaign filter entry: an optional single campaign, whether the entry means
 * one campaign or all of them, the campaign period, and the loaded business campaigns the entry
 * was built from.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.BusinessLayer.Campaigns;
using Campaign = Ixritec.ApplicationLayer.Campaigns.Campaign;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class CampaignFilterValue
    {
        internal CampaignFilterValue(Campaign value, CampaignFilterType type, CampaignPeriod period, IEnumerable<BusinessLayer.Campaigns.Campaign> campaigns)
        {
            Campaign = value;
            Type = type;
            Period = period;
            Campaigns = campaigns;
        }

        public Campaign Campaign { get; private set; }

        public CampaignFilterType Type { get; private set; }

        internal CampaignPeriod Period { get; private set; }

        internal IEnumerable<BusinessLayer.Campaigns.Campaign> Campaigns { get; private set; }

        /// <summary>
        /// Two values count as equal when Campaign, Type and Period match; Campaigns is not
        /// compared. A null argument returns false, and two "All" entries with null campaigns
        /// compare equal if their period matches.
        /// </summary>
        public bool Equals(CampaignFilterValue filterValue)
        {
            return filterValue is object && object.Equals(filterValue.Campaign, Campaign) &&  object.Equals(filterValue.Type, Type) && object.Equals(filterValue.Period, Period);
        }
    }
}
