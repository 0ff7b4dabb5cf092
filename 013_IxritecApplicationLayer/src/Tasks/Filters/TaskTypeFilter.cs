/*
 * Multi-select filter on task type, where the types are codelist items passed in at construction.
 * It is active once any type is picked, and applying it passes the chosen items' business-layer
 * codelist items to the filter builder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using BlTask = Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks.Filters
{
    using Task = System.Threading.Tasks.Task;
    public class TaskTypeFilter : TaskManyFromManyFilter<CodelistItem>
    {
        internal TaskTypeFilter(IEnumerable<CodelistItem> codelistItems)
            : base(
                   TaskFilterType.Type,
                   codelistItems,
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
                                          IEnumerable<CodelistItem> filterTypes)
        {
            if (filterTypes.Any())
            {
                // Unwraps each chosen item to the business-layer codelist item the filter builder
                // works with.
                var blTypes = filterTypes.Select(x => x.BlCodelistItem).ToArray();
                filter.FilterOnlyTasksWithTypes(blTypes);
            }

            return Task.FromResult(0);
        }

        private static bool GetIsActive(IEnumerable<CodelistItem> values)
        {
            return values.Any();
        }
    }
}
