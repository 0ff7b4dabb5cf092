/*
 * Binds the generic codelist filter to codelist slot 11 through the Codelist11 type tag. Its
 * setter narrows products to those whose codelist-11 value matches the chosen item's
 * business-layer item.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Warehouses.Filters
{
    public class WarehouseProductCodelist11Filter : WarehouseProductCodelistFilter
    {
        internal WarehouseProductCodelist11Filter(string label, IEnumerable<CodelistItem> codelist11PossibleValues)
            : base(WarehouseProductFilterType.Codelist11,
            label,
            codelist11PossibleValues,
            ExecuteSetFilter)
        { }

        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, CodelistItem value)
        {
            // Through the base SetFilter this only runs when IsActive found the value non-null, so
            // BlCodelistItem is read from a real item.
            filter.FilterProductsWhereCodelist11ValueIs(value.BlCodelistItem);
            return Task.FromResult(0);
        }
    }
}
