using Ixritec.ApplicationLayer.Documents.Orders.Filters;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    /// <summary>
    /// NewInListing product filter type
    /// </summary>
    internal class NewInListingProductFilterType : ConfigurationProductFilterType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewInListingProductFilterType"/> class.
        /// </summary>
        public NewInListingProductFilterType()
            : base("NewInListing")
        {
        }

        /// <summary>
        /// Takes no parameter or draft context; the filter decides what counts as newly listed.
        /// </summary>
        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            // A new filter is built on every call, so no state is shared between orders.
            return new NewInListingProductFilter();
        }
    }
}
