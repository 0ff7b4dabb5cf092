/*
 * Builds the order product filter for codelist 9: it offers the codelist's possible values as
 * selectable items and, once one is chosen, narrows the product query to products carrying that
 * value.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    using System.Linq;
    using System.Threading.Tasks;
    using Ixritec.ApplicationLayer.Codelists;
    using Ixritec.ApplicationLayer.Documents.Orders.Filters;
    using Ixritec.BusinessLayer.Documents.Orders;
    using Ixritec.BusinessLayer.Products;

    internal class Codelist9ProductFilterType : ConfigurationProductFilterType
    {
        internal Codelist9ProductFilterType()
            : base("ProductCodelist9")
        {
        }

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            // Loads the possible values before the next line enumerates them into CodelistItem
            // wrappers.
            Product.Codelist9PossibleValues.LoadItems();
            var items = Product.Codelist9PossibleValues.Select(x => new CodelistItem(x)).ToList();
            return new OrderProductCodelistFilter(OrderProductFilterType.Codelist9, Product.Codelist9Label, items, ExecuteSetFilter);
        }

        /// <summary>
        /// Callback handed to the codelist filter; it receives the chosen item and adds a condition
        /// on its business-layer codelist item to the builder.
        /// </summary>
        private Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Order order, CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist9ValueIs(codelistItem.BlCodelistItem);
            // The work is synchronous, so an already completed task satisfies the Task-returning
            // callback signature.
            return Task.FromResult(0);
        }
    }
}
