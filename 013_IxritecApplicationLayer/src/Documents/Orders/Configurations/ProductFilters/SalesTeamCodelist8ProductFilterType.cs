/*
 * Product filter type named ProductSalesTeamCodelist8 that builds a codelist filter for the order
 * screen. It loads the sales-team codelist 8 values for the draft's sales team and wraps them as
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

    internal class SalesTeamCodelist8ProductFilterType : ConfigurationProductFilterType
    {
        internal SalesTeamCodelist8ProductFilterType() : base("ProductSalesTeamCodelist8")
        {

        }

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            // The possible-values collection is loaded through a filter limited to the draft's
            // sales team, so only that team's items become choices.
            var possibleItems = ProductSTData.STCodelist8PossibleValues;            
            var codelistItemFilter = new CodelistItemCollectionFilterBuilder();
            codelistItemFilter.FilterCodelistItemForSalesTeams(new SalesTeam[] { editableOrderDraft.BlOrderDraft.SalesTeam });
            possibleItems.LoadItems(codelistItemFilter);
            var transformedItems = possibleItems.Select(x => new CodelistItem(x)).ToList();
            // filterParameter is not used; the label comes from ProductSTData.STCodelist8Label.
            return new OrderProductCodelistFilter(OrderProductFilterType.SalesTeamCodelist8, ProductSTData.STCodelist8Label, transformedItems, ExecuteSetFilter);
        }

        /// <summary>
        /// Applies the chosen item to the product query for the order's sales team; the work is
        /// synchronous, so a completed task is returned.
        /// </summary>
        private Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Order order, CodelistItem codelistItem)
        {
            filter.FilterProductsWhereSalesTeamCodelist8ValueIs(order.SalesTeam, codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }
    }
}
