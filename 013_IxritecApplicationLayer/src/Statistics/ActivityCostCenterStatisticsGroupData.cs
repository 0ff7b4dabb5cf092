/*
 * Holds one statistics group's display name and its summed duration; a null name marks the "other"
 * group built by ActivityCostCenterDataStatistics.
 */
using System;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class ActivityCostCenterStatisticsGroupData
    {
        private readonly String _activityCostCenterName;

        internal ActivityCostCenterStatisticsGroupData(String name)
        {
            _activityCostCenterName = name;
        }

        public string ActivityCostCenterName { get { return _activityCostCenterName; } }
        public TimeSpan Duration { get; internal set; }

    }
}
