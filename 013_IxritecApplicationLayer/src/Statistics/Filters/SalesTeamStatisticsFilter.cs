/*
 * Applies a chosen set of sales teams to statistics filter settings. The filter type and the
 * offered teams are passed to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class SalesTeamStatisticsFilter : StatisticsFilterManyFromManyFilter<SalesTeam>
    {
        public SalesTeamStatisticsFilter(IEnumerable<SalesTeam> availableValues)
            : base(StatisticsFilterType.SalesTeam, availableValues)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<SalesTeam> value)
        {
            // Null is replaced by an empty list, and the filter is active only when a team is
            // selected.
            var values = value?.ToList() ?? new List<SalesTeam>();

            var isActive = value != null && values.Count > 0;
            settings.SetSalesTeams(values);
            return isActive;
        }
    }
}
