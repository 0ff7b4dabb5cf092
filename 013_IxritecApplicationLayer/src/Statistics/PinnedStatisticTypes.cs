/*
 * Holds a pinned location fixed at construction and its list of statistics, which stays null until
 * assigned.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Statistics
{
    internal class PinnedStatisticTypes
    {
        public PinnedStatisticTypes(PinnedLocation location)
        {
            Location = location;
        }

        public PinnedLocation Location { get; }
        public List<Statistic> StatisticTypes { get; set; }
    }
}
