using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Tasks;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class TaskPriorityStatisticsFilter : StatisticsFilterManyFromManyFilter<TaskPriority>
    {
        internal TaskPriorityStatisticsFilter(IEnumerable<TaskPriority> availableValues)
            : base(StatisticsFilterType.TaskPriority, availableValues)
        { }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<TaskPriority> value)
        {
            // A null value becomes an empty list, so the stored priorities are cleared and false
            // is returned.
            List<TaskPriority> objectValue = value?.ToList() ?? new List<TaskPriority>();
            bool isFiltered = objectValue.Count > 0;
            settings.SetTaskPriorities(objectValue);
            return isFiltered;
        }
    }
}
