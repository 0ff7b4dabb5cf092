/*
 * Final-order filter that selects any number of sales teams from the supplied list. When applied,
 * it restricts the builder to orders created for those teams.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder
{
    public class FinalOrderSalesTeamFilter : FinalOrderManyFromManyFilter<SalesTeam>
    {
        internal FinalOrderSalesTeamFilter(IEnumerable<SalesTeam> availableValues) : base(
            FinalOrderFilterType.SalesTeam, availableValues, SetFilter)
        {
        }

        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// Runs synchronously, passing the business-layer object of each selected team, and returns
        /// an already completed task.
        /// </summary>
        private static Task SetFilter(FinalOrderCollectionFilterBuilder filter, IEnumerable<SalesTeam> salesTeams)
        {
            filter.FilterFinalOrdersCreatedForSalesTeams(salesTeams.Select((x) => x.BlSalesTeam));
            return Task.FromResult(0);
        }
    }
}
