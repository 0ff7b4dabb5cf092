/*
 * Yes/no filter on whether tasks are mandatory, built on the one-from-many base with true and
 * false as its two choices. A null value makes it inactive. True and false each add the matching
 * restriction to the filter builder, and the returned task is already complete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks.Filters
{
    using Task = System.Threading.Tasks.Task;
    public class TaskMandatoryFilter : TaskOneFromManyFilter<bool?>
    {
        internal TaskMandatoryFilter()
            : base(
                   TaskFilterType.Mandatory,
                   new List<bool?>
                   {
                       true,
                       false
                   },
                   GetIsActive,
                   ExecuteSetFilter
        )
        {
        }

        /// <summary>
        /// Its two fixed choices always exist, so it reports available items whatever the data.
        /// </summary>
        internal override bool HasAvailableItems
        {
            get { return true; }
        }

        private static Task ExecuteSetFilter(TaskCollectionFilterBuilder filter, bool? value)
        {
            // GetValueOrDefault turns null into false, so only the explicit false check below
            // keeps null from applying the not-mandatory restriction.
            if (value.GetValueOrDefault())
            {
                filter.FilterOnlyMandatoryTasks();
            }
            else if (value == false)
            {
                filter.FilterOnlyNotMandatoryTasks();
            }

            return Task.FromResult(0);
        }

        private static bool GetIsActive(bool? value)
        {
            return value != null;
        }
    }
}
