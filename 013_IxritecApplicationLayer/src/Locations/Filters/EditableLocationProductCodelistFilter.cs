/*
 * A filter that picks one item from a codelist, shown under the stored label. The delegate passed
 * in by the caller decides how the chosen item narrows the products, so one class serves several
 * filter types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Products;
using BlCodelistItem = Ixritec.BusinessLayer.Codelists.CodelistItem;
namespace Ixritec.ApplicationLayer.Locations.Filters
{
    public class EditableLocationProductCodelistFilter :
        EditableLocationProductOneFromManyFilter<CodelistItem>
    {
        private readonly string _codelistLabel;

        internal EditableLocationProductCodelistFilter(
            EditableLocationProductFilterType filterType,
            string codelistLabel,
            IEnumerable<CodelistItem> availableValues,
            Func<ProductCollectionFilterBuilder, CodelistItem, Task> executeSetFilter) :
            base(
                filterType,
                availableValues,
                GetIsActive,
                executeSetFilter)
        {
            _codelistLabel = codelistLabel;
        }

        public string CodelistLabel => _codelistLabel;

        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// A selected item makes the filter active; null, which is the cleared value, makes it
        /// inactive.
        /// </summary>
        private static bool GetIsActive(CodelistItem codelistItem) => codelistItem != null;
    }
}
