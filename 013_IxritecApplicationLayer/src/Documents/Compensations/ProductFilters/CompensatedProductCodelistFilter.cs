/*
 * Generic single-choice filter over codelist items. The caller supplies the filter type, the
 * choices and the code that applies a chosen item to the builder. This class only adds a stored
 * label and treats any non-null item as an active selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class CompensatedProductCodelistFilter : CompensatedProductOneFromManyFilter<CodelistItem>
    {
        private readonly string _codelistLabel;

        /// <summary>
        /// The values and delegate pass through to the base unchanged. codelistLabel is kept only
        /// to be read back through CodelistLabel.
        /// </summary>
        internal CompensatedProductCodelistFilter(CompensatedProductFilterType filterType, string codelistLabel,
            IEnumerable<CodelistItem> availableValues, 
            Func<ProductCollectionFilterBuilder, CodelistItem, Task> executeSetFilter)
            : base(filterType, availableValues, GetIsActive, executeSetFilter)
        {
            _codelistLabel = codelistLabel;
        }

        public string CodelistLabel
        {
            get { return _codelistLabel; }
        }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        private static bool GetIsActive(CodelistItem codelistItem)
        {
            return codelistItem != null;
        }
    }
}
