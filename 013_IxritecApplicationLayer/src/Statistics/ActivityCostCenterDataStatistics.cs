/*
 * Sums activity durations per cost center into at most numberOfStatistics groups, with any excess
 * summed into one extra group. GetGroupedActivityCostCenterDurationAsync picks how many named
 * slots to allow. It then has SumaActivityCostCentersAsync fill a dictionary keyed by the cost
 * center's CodelistItemInternalId and hand back the overflow group. The entries are handled
 * longest first, and each one's cost center is looked up asynchronously in turn. The named groups
 * come first in the result, and the overflow group, if any, is appended last.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Statistics.Filters;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class ActivityCostCenterDataStatistics
    {
        private readonly List<ActivityCostCenter> _activityCostCenters;
        private readonly bool _isAnyFilterActive;

        internal ActivityCostCenterDataStatistics(List<ActivityCostCenter> activityCostCenters, bool isAnyFilterActive)
        {
            _activityCostCenters = activityCostCenters;
            _isAnyFilterActive = isAnyFilterActive;
        }
        public bool IsAnyFilterActive { get { return this._isAnyFilterActive; } }
        /// <summary>
        /// When there are more entries than numberOfStatistics, one slot is kept for the overflow
        /// group. For example, 5 entries with a limit of 3 give at most 2 named groups plus one
        /// "other". With 3 or fewer entries, all 3 slots may be named. A limit of 0 or less sends
        /// every entry to "other".
        /// </summary>
        public async Task<CollectionPresenter<ActivityCostCenterStatisticsGroupData>> GetGroupedActivityCostCenterDurationAsync(int numberOfStatistics)
        {
            var activityCostCenterStatisticsGroupDatas = new Dictionary<int, ActivityCostCenterStatisticsGroupData>();
            ActivityCostCenterStatisticsGroupData otherGroup = null;

            if (_activityCostCenters.Count <= numberOfStatistics)
            {
                otherGroup = await SumaActivityCostCentersAsync(numberOfStatistics, activityCostCenterStatisticsGroupDatas);
            }
            else
            {
                otherGroup = await SumaActivityCostCentersAsync(numberOfStatistics - 1, activityCostCenterStatisticsGroupDatas);
            }
            var statisitics = activityCostCenterStatisticsGroupDatas.Values.ToList();
            if (otherGroup != null)
                statisitics.Add(otherGroup);
            return new CollectionPresenter<ActivityCostCenterStatisticsGroupData>(statisitics);
        }

        private async Task<ActivityCostCenterStatisticsGroupData> SumaActivityCostCentersAsync(int numberOfStatistics, Dictionary<int, ActivityCostCenterStatisticsGroupData> activityCostCenterStatisticsGroupDatas)
        {
            ActivityCostCenterStatisticsGroupData otherGroup = null;
            // Descending order makes the longest durations claim the limited named slots first.
            var orderedActivityCostCenters = _activityCostCenters.OrderByDescending(x => x.Duration).ToList();

            for (int i = 0; i < orderedActivityCostCenters.Count; i++)
            {
                // Lookups are awaited one at a time, so the slot decisions follow the duration
                // order.
                var costCenter = await orderedActivityCostCenters[i].GetCostCenterCodelistAsync();
                // Once the slot limit is reached, a duration whose cost center already has a group
                // still goes to that group; other durations, and any with no cost center, go to "other".
                if (costCenter != null && (activityCostCenterStatisticsGroupDatas.ContainsKey(costCenter.CodelistItemInternalId) || activityCostCenterStatisticsGroupDatas.Count < numberOfStatistics))
                {
                    if (!activityCostCenterStatisticsGroupDatas.ContainsKey(costCenter.CodelistItemInternalId))
                    {
                        activityCostCenterStatisticsGroupDatas.Add(costCenter.CodelistItemInternalId, new ActivityCostCenterStatisticsGroupData(costCenter.Value));
                    }
                    activityCostCenterStatisticsGroupDatas[costCenter.CodelistItemInternalId].Duration += orderedActivityCostCenters[i].Duration;
                }
                else
                {
                    if (otherGroup == null)
                    {
                        // A null name marks the overflow group when it is shown next to the named
                        // groups.
                        otherGroup = new ActivityCostCenterStatisticsGroupData(null);
                    }

                    otherGroup.Duration += orderedActivityCostCenters[i].Duration;
                }
            }

            // Stays null when every entry fit a named group, so the caller adds no "other" row.
            return otherGroup;
        }
    }
}
