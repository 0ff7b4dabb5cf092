/*
 * Builds an order product filter whose choices are the codelist 10 values for the order draft's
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
    /// search field predefined values (values are loaded from <see cref="ProductSTData.STCodelist10PossibleValues"/>)
    /// </summary>
    /// <seealso cref="Ixritec.ApplicationLayer.Documents.Orders.Configurations.ConfigurationProductFilterType" />
    internal class SalesTeamCodelist10ProductFilterType : ConfigurationProductFilterType
    {
        #region ctor

        internal SalesTeamCodelist10ProductFilterType() : base("ProductSalesTeamCodelist10")
        {
        }

        #endregion

        #region Methods

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            var items = ProductSTData.STCodelist10PossibleValues;
            var codelistItemCollectionFilterBuilder = new CodelistItemCollectionFilterBuilder();
            // Only values tied to this one sales team are kept.
            codelistItemCollectionFilterBuilder.FilterCodelistItemForSalesTeams(new[] { editableOrderDraft.BlOrderDraft.SalesTeam });
            // The builder carries its sales-team restriction before LoadItems receives it;
            // editableOrderDraft must not be null, as BlOrderDraft is read from it directly.
            items.LoadItems(codelistItemCollectionFilterBuilder);

            // ToList fixes the wrapped choices when GetFilter runs; if no value belongs to the
            // sales team the list is empty and the filter is still created.
            var possibleValues = items.Select(x => new CodelistItem(x))
                .ToList();

            return new OrderProductCodelistFilter(OrderProductFilterType.SalesTeamCodelist10,
                ProductSTData.STCodelist10Label,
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
            filter.FilterProductsWhereSalesTeamCodelist10ValueIs(order.SalesTeam, codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        #endregion
    }
}
