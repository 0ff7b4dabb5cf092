/*
 * Multi-select filter that restricts tasks to the chosen sales teams. Its choices come from the
 * teams passed at construction, and applying it hands their business-layer counterparts to the
 * filter builder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.SalesTeams;
using BlTask = Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks.Filters
{
    using Task = System.Threading.Tasks.Task;
    public class TaskSalesTeamFilter : TaskManyFromManyFilter<SalesTeam>
    {
        internal TaskSalesTeamFilter(IEnumerable<SalesTeam> salesTeams)
            : base(
                   TaskFilterType.SalesTeam,
                   salesTeams,
                   GetIsActive,
                   SetFilter
        )
        {
        }

        /// <summary>
        /// Unlike the other filters, which need only one choice, this reports no available items
        /// for zero or one team.
        /// </summary>
        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Count() > 1; }
        }

        private static Task SetFilter(BlTask.TaskCollectionFilterBuilder filter, IEnumerable<SalesTeam> filterSalesTeams)
        {
            if (filterSalesTeams.Any())
            {
                var blSalesTeams = filterSalesTeams.Select(x => x.BlSalesTeam).ToArray();
                filter.FilterOnlyTasksWithSalesTeams(blSalesTeams);
            }

            return Task.FromResult(0);
        }

        private static bool GetIsActive(IEnumerable<SalesTeam> values)
        {
            return values.Any();
        }
    }
}
