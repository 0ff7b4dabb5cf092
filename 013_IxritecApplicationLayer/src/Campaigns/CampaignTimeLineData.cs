/*
 * Holds the data for a campaign timeline: an optional start and end taken from a min/max pair
 * (Item1 start, Item2 end, either may be null) and the campaigns to show.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class CampaignTimeLineData
    {
        internal CampaignTimeLineData(Tuple<DateTime?, DateTime?> minAndMax, IEnumerable<Campaign> campaigns)
        {
            StartTimeline = minAndMax.Item1;
            EndTimeline = minAndMax.Item2;
            Campaigns = campaigns;
        }

        public DateTime? StartTimeline { get; private set; }

        public DateTime? EndTimeline { get; private set; }

        public IEnumerable<Campaign> Campaigns { get; private set; }
    }
}
