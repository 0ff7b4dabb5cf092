/*
 * Multi-select filter on task status, with its choices passed in at construction. It is active
 * once any status is picked, and applying it casts each status to the business-layer enum for the
 * filter builder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BlTask = Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks.Filters
{
    using Task = System.Threading.Tasks.Task;
    public class TaskStatusFilter : TaskManyFromManyFilter<TaskStatus>
    {
        internal TaskStatusFilter(IEnumerable<TaskStatus> filterTaskStatusValues)
            : base(
                   TaskFilterType.Status,
                   filterTaskStatusValues,
                   GetIsActive,
                   SetFilter
        )
        {
        }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        private static Task SetFilter(BlTask.TaskCollectionFilterBuilder filter,
                                          IEnumerable<TaskStatus> filterStatuses)
        {
            if (filterStatuses.Any())
            {
                // A plain enum cast maps by underlying number, so each application-layer status
                // must share its value with the business-layer status it stands for.
                var blStatuses = filterStatuses.Select(x => (BlTask.TaskStatus)x).ToArray();
                filter.FilterOnlyTasksWithStatuses(blStatuses);
            }

            return Task.FromResult(0);
        }

        private static bool GetIsActive(IEnumerable<TaskStatus> values)
        {
            return values.Any();
        }
    }
}
