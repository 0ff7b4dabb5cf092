/*
 * Exposes product codelist 8 as an order product filter. GetFilter loads its possible values,
 * wraps each for the application layer and hands them, with the codelist label and
 * ExecuteSetFilter, to an OrderProductCodelistFilter.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    internal class Codelist8ProductFilterType : ConfigurationProductFilterType
    {
        internal Codelist8ProductFilterType()
            : base("ProductCodelist8")
        {
        }

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            var cli = Product.Codelist8PossibleValues;

            cli.LoadItems();

            var values
                = cli
                    .Select(x => new Codelists.CodelistItem(x))
                    .ToList();

            return new OrderProductCodelistFilter(OrderProductFilterType.Codelist8, Product.Codelist8Label, values, ExecuteSetFilter);
        }

        /// <summary>
        /// Callback run with the chosen value. It narrows the builder to products whose codelist 8
        /// value is that item's business-layer value, and returns an already completed task because
        /// the work is synchronous.
        /// </summary>
        private Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Order order, Codelists.CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist8ValueIs(codelistItem.BlCodelistItem);

            return Task.FromResult(0);
        }
    }
}
