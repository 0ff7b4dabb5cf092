/*
 * Multi-select filter on task priority, with high, normal and low as its fixed choices. It is
 * active once at least one priority is picked. Applying it converts each chosen priority to the
 * business-layer enum and restricts the builder to those priorities.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BlTask = Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks.Filters
{
    using Task = System.Threading.Tasks.Task;
    public class TaskPriorityFilter : TaskManyFromManyFilter<TaskPriority>
    {
        internal TaskPriorityFilter()
            : base(
                   TaskFilterType.Priority,
                   FilterTaskPriorityValues,
                   GetIsActive,
                   SetFilter
        )
        {
        }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Builds a new list on every read; the constructor reads it once, and the base class keeps
        /// that instance for the filter's life.
        /// </summary>
        private static IEnumerable<TaskPriority> FilterTaskPriorityValues
        {
            get {
                return new List<TaskPriority>()
                {
                    TaskPriority.High,
                    TaskPriority.Normal,
                    TaskPriority.Low
                };
            }
        }

        private static Task SetFilter(BlTask.TaskCollectionFilterBuilder filter, IEnumerable<TaskPriority> filterPriorities)
        {
            if (filterPriorities.Any())
            {
                // A plain enum cast maps each value by its underlying number, so the two priority
                // enums must stay aligned value for value.
                var blPriorities = filterPriorities.Select(x => (BlTask.TaskPriority)x).ToArray();
                filter.FilterTasksWithPriority(blPriorities);
            }

            return Task.FromResult(0);
        }

        private static bool GetIsActive(IEnumerable<TaskPriority> values)
        {
            return values.Any();
        }
    }
}
