/*
 * Product filter type named ProductSalesTeamCodelist9 that builds a codelist filter for the order
 * screen. It loads the sales-team codelist 9 values for the draft's sales team and wraps them as
 * application codelist items. It also passes a callback that restricts the product query to
 * products carrying the chosen value.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    internal class SalesTeamCodelist9ProductFilterType : ConfigurationProductFilterType
    {
        internal SalesTeamCodelist9ProductFilterType() : base("ProductSalesTeamCodelist9")
        {

        }

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            // The possible-values collection is loaded through a filter limited to the draft's
            // sales team, so only that team's items become choices.
            var possibleItems = ProductSTData.STCodelist9PossibleValues;
            var codelistItemFilter = new CodelistItemCollectionFilterBuilder();
            codelistItemFilter.FilterCodelistItemForSalesTeams(new SalesTeam[] { editableOrderDraft.BlOrderDraft.SalesTeam });
            possibleItems.LoadItems(codelistItemFilter);
            var transformedItems = possibleItems.Select(x => new CodelistItem(x)).ToList();
            // filterParameter is not used; the label comes from ProductSTData.STCodelist9Label.
            return new OrderProductCodelistFilter(OrderProductFilterType.SalesTeamCodelist9, ProductSTData.STCodelist9Label, transformedItems, ExecuteSetFilter);
        }

        /// <summary>
        /// Applies the chosen item to the product query for the order's sales team; the work is
        /// synchronous, so a completed task is returned.
        /// </summary>
        private Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Order order, CodelistItem codelistItem)
        {
            filter.FilterProductsWhereSalesTeamCodelist9ValueIs(order.SalesTeam, codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }
    }
}
