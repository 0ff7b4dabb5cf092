/*
 * Builds an order product filter whose choices are the codelist 6 values for the order draft's
 * sales team. GetFilter loads and wraps those values, then hands ExecuteSetFilter to
 * OrderProductCodelistFilter as the callback that narrows a product query to the picked value.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Products;
using BlOrder = Ixritec.BusinessLayer.Documents.Orders.Order;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// Order products filter filtering product by
    /// search field predefined values (values are loaded from <see cref="ProductSTData.STCodelist6PossibleValues"/>)
    /// </summary>
    /// <seealso cref="Ixritec.ApplicationLayer.Documents.Orders.Configurations.ConfigurationProductFilterType" />
    internal class SalesTeamCodelist6ProductFilterType : ConfigurationProductFilterType
    {
        #region ctor

        internal SalesTeamCodelist6ProductFilterType() : base("ProductSalesTeamCodelist6")
        {
        }

        #endregion

        #region Methods

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            var items = ProductSTData.STCodelist6PossibleValues;
            var codelistItemCollectionFilterBuilder = new CodelistItemCollectionFilterBuilder();
            // The values are limited to that single sales team.
            codelistItemCollectionFilterBuilder.FilterCodelistItemForSalesTeams(new[] { editableOrderDraft.BlOrderDraft.SalesTeam });
            // The builder carries its sales-team restriction before LoadItems receives it;
            // editableOrderDraft must not be null, as BlOrderDraft is read from it directly.
            items.LoadItems(codelistItemCollectionFilterBuilder);

            // ToList fixes the wrapped choices when GetFilter runs; if no value belongs to the
            // sales team the list is empty and the filter is still created.
            var possibleValues = items.Select(x => new CodelistItem(x))
                .ToList();

            return new OrderProductCodelistFilter(OrderProductFilterType.SalesTeamCodelist6,
                ProductSTData.STCodelist6Label,
                possibleValues,
                ExecuteSetFilter);
        }

        /// <summary>
        /// Uses the sales team of the order passed to this callback, not of the draft given to
        /// GetFilter; Task.FromResult(0) supplies an already finished task for the Task-returning
        /// callback.
        /// </summary>
        private Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, BlOrder order, CodelistItem codelistItem)
        {
            filter.FilterProductsWhereSalesTeamCodelist6ValueIs(order.SalesTeam, codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        #endregion
    }
}
