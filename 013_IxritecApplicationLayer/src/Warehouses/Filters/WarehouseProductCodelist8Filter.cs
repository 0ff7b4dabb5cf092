/*
 * Binds the generic codelist filter to codelist slot 8 through the Codelist8 type tag. Its setter
 * narrows products to those whose codelist-8 value matches the chosen item's business-layer item.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Warehouses.Filters
{
    public class WarehouseProductCodelist8Filter : WarehouseProductCodelistFilter
    {
        internal WarehouseProductCodelist8Filter(string label, IEnumerable<CodelistItem> codelist8PossibleValues)
            : base(WarehouseProductFilterType.Codelist8,
            label,
            codelist8PossibleValues,
            ExecuteSetFilter)
        { }

        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, CodelistItem value)
        {
            // Through the base SetFilter this only runs when IsActive found the value non-null, so
            // BlCodelistItem is read from a real item.
            filter.FilterProductsWhereCodelist8ValueIs(value.BlCodelistItem);
            return Task.FromResult(0);
        }
    }
}
