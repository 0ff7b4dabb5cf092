/*
 * Shared base for the numbered codelist filters. It fixes activity to "an item is chosen" and
 * carries a display label for the codelist. Each subclass supplies its own filter type and builder
 * call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Warehouses.Filters
{
    public class WarehouseProductCodelistFilter : WarehouseProductOneFromManyFilter<CodelistItem>
    {
        private readonly string _codelistLabel;

        internal WarehouseProductCodelistFilter(WarehouseProductFilterType filterType, string codelistLabel,
            IEnumerable<CodelistItem> availableValues, Func<ProductCollectionFilterBuilder, CodelistItem, Task> executeSetFilter)
            : base(filterType,
                availableValues,
                GetIsActive,
                executeSetFilter)
        {
            _codelistLabel = codelistLabel;
        }

        public string CodelistLabel { get { return _codelistLabel; } }

        private static bool GetIsActive(CodelistItem codelistItem)
        {
            // ClearValue sets a null item, so a cleared filter is inactive and SetFilter adds
            // nothing to the builder.
            return codelistItem != null;
        }
    }
}
