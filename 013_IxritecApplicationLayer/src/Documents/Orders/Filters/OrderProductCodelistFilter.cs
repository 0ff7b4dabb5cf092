using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// CodelistFilter 
    /// </summary>
    public class OrderProductCodelistFilter : OrderProductOneFromManyFilter<CodelistItem>
    {
        /// <summary>
        /// Display label for the codelist. It is stored as given, with no check for null or empty.
        /// </summary>
        private readonly string _codelistLabel;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filterType">filter Type</param>
        /// <param name="codelistLabel">codelist Label</param>
        /// <param name="availableValues">available Values</param>
        /// <param name="executeSetFilter">execute Set Filter</param>
        internal OrderProductCodelistFilter(OrderProductFilterType filterType, string codelistLabel, IEnumerable<CodelistItem> availableValues, 
            System.Func<ProductCollectionFilterBuilder, Order, CodelistItem, Task> executeSetFilter)
            : base(filterType,
                availableValues, GetIsActive, executeSetFilter)
        {
            // The caller supplies the filter type and the builder action, so one class serves many
            // codelist-based filters.
            _codelistLabel = codelistLabel;
        }

        /// <summary>
        /// Codelist Label
        /// </summary>
        public string CodelistLabel
        {
            // Used by the screen as the filter caption.
            get { return _codelistLabel; }
        }

        /// <summary>
        /// returns true if filter has available items
        /// if its AvailableValues.Lenght 0 
        /// return false
        /// </summary>
        internal override bool HasAvailableItems
        {
            // False when the codelist supplied no items.
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        ///  GetIsActive(OrderProductOneFromManyFilter) is true if current Value is not null
        /// </summary>
        /// <param name="codelistItem">Value</param>
        /// <returns>
        /// true if Value != null,
        /// </returns>
        private static bool GetIsActive(CodelistItem codelistItem)
        {
            // Any non-null item activates the filter; ClearValue sets Value back to null.
            return codelistItem != null;
        }
    }
}
