namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    using Ixritec.ApplicationLayer.Documents.Orders.Filters;

    /// <summary>
    /// Highlighted product filter type
    /// </summary>
    internal class HighlightedFilterType : ConfigurationProductFilterType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HighlightedFilterType" /> class
        /// </summary>
        internal HighlightedFilterType()
            : base("Highlighted")
        {
        }

        /// <summary>
        /// Gets the filter
        /// </summary>
        /// <param name="filterParameter">The filter Parameter</param>
        /// <param name="editableOrderDraft">The editable OrderDraft</param>
        /// <returns>An order filter</returns>
        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            // The filter parameter and draft are not used; the filter needs no order context.
            return new HighlightedProductFilter();
        }
    }
}
