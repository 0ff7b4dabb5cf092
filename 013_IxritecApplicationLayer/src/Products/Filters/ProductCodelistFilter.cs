/*
 * A single-choice filter over codelist items, labelled by CodelistLabel. The caller supplies the
 * filter type, the choices and the action that writes a chosen item into the builder. Any non-null
 * selection makes the filter active, and ClearValue sets it back to null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
    public class ProductCodelistFilter : ProductOneFromManyFilter<CodelistItem> {
        #region fields
        private readonly string _codelistLabel;
        #endregion

        #region constructors
        internal ProductCodelistFilter(ProductFilterType filterType, string codelistLabel, IEnumerable<CodelistItem> availableValues, System.Func<ProductCollectionFilterBuilder, CodelistItem, Task> executeSetFilter) 
            : base(filterType, availableValues, GetIsActive, executeSetFilter) {
            _codelistLabel = codelistLabel;
        }
        #endregion

        #region properties
        public string CodelistLabel => _codelistLabel;
        /// <summary>
        /// False when the caller passes an empty list of codelist items.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();
        #endregion

        #region methods
        private static bool GetIsActive(CodelistItem codelistItem) {
            return codelistItem != null;
        }
        #endregion
    }
}
