/*
 * Final-order filter that selects any number of order types from the supplied codelist items. When
 * applied, it restricts the builder to orders with those types.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder
{
    public class FinalOrderTypeFilter : FinalOrderManyFromManyFilter<CodelistItem>
    {
        internal FinalOrderTypeFilter(IEnumerable<CodelistItem> availableValues) : base(FinalOrderFilterType.Type,
            availableValues, SetFilter)
        {
        }

        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// Runs synchronously: projects each selected item to its business-layer codelist item and
        /// returns a completed task.
        /// </summary>
        private static Task SetFilter(FinalOrderCollectionFilterBuilder filter, IEnumerable<CodelistItem> salesTeams)
        {
            filter.FilterFinalOrdersWithTypes(salesTeams.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }
    }
}
