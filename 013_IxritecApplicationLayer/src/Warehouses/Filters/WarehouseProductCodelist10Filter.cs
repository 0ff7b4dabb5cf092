/*
 * Binds the generic codelist filter to codelist slot 10 through the Codelist10 type tag. Its
 * setter narrows products to those whose codelist-10 value matches the chosen item's
 * business-layer item.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Warehouses.Filters
{
    public class WarehouseProductCodelist10Filter : WarehouseProductCodelistFilter
    {
        internal WarehouseProductCodelist10Filter(string label, IEnumerable<CodelistItem> codelist10PossibleValues)
            : base(WarehouseProductFilterType.Codelist10,
            label,
            codelist10PossibleValues,
            ExecuteSetFilter)
        { }

        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, CodelistItem value)
        {
            // Through the base SetFilter this only runs when IsActive found the value non-null, so
            // BlCodelistItem is read from a real item.
            filter.FilterProductsWhereCodelist10ValueIs(value.BlCodelistItem);
            return Task.FromResult(0);
        }
    }
}
