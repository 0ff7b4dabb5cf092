using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Statistics
{
    /// <summary>
    /// Holds the statistics pinned to each location for the signed-in user.
    /// </summary>
    public class StatisticTypePresenter
    {
        private readonly List<PinnedStatisticTypes> _pinnedStatisticTypes =
            Enum.GetValues(typeof(PinnedLocation)).Cast<PinnedLocation>().Select(x => new PinnedStatisticTypes(x)).ToList();

        /// <summary>
        /// Drops the pinned statistics of every location, so they are loaded again for the user.
        /// </summary>
        public void ResetStatisticTypes()
        {
            foreach (var pinnedStatisticTypes in _pinnedStatisticTypes)
            {
                pinnedStatisticTypes.StatisticTypes = null;
            }
        }
    }
}
