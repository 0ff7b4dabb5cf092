/*
 * Filters tasks by a chosen subset of task-type codelist items. SetFilter copies the selection
 * into the settings and returns true only when at least one item is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class TaskTypeStatisticsFilter : StatisticsFilterManyFromManyFilter<CodelistItem>
    {
        internal TaskTypeStatisticsFilter(IEnumerable<CodelistItem> availableValues)
            : base(StatisticsFilterType.TaskType, availableValues)
        { }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<CodelistItem> value)
        {
            // With an empty selection the stored task types are cleared and false is returned.
            List<CodelistItem> objectValue = value.ToList();
            bool isFiltered = value != null && objectValue.Count > 0;
            settings.SetTaskTypes(objectValue);
            return isFiltered;
        }
    }
}
