/*
 * Binds the generic codelist filter to codelist slot 6 through the Codelist6 type tag. Its setter
 * narrows products to those whose codelist-6 value matches the chosen item's business-layer item.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Warehouses.Filters
{
    public class WarehouseProductCodelist6Filter : WarehouseProductCodelistFilter
    {
        internal WarehouseProductCodelist6Filter(string label, IEnumerable<CodelistItem> codelist6PossibleValues)
            : base(WarehouseProductFilterType.Codelist6,
            label,
            codelist6PossibleValues,
            ExecuteSetFilter)
        { }

        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, CodelistItem value)
        {
            // Through the base SetFilter this only runs when IsActive found the value non-null, so
            // BlCodelistItem is read from a real item.
            filter.FilterProductsWhereCodelist6ValueIs(value.BlCodelistItem);
            return Task.FromResult(0);
        }
    }
}
