/*
 * Carries a displayed-days range and a sequence of campaign periods, both set once through the
 * internal constructor and kept as given, with the periods sequence stored by reference.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    internal class CampaignFilterSettingsValue
    {
        internal CampaignFilterSettingsValue(CampaignDisplayedDaysType daysRange, IEnumerable<CampaignPeriodType> periods)
        {
            DaysRange = daysRange;
            Periods = periods;

        }
        internal CampaignDisplayedDaysType DaysRange { get; private set; }
        internal IEnumerable<CampaignPeriodType> Periods { get; private set; }
    }
}
