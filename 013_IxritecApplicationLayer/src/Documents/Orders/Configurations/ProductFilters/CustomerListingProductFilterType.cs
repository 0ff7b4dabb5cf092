/*
 * Registered as CustomerListing; for any parameter it returns a new CustomerListingProductFilter
 * built from the whole editable draft rather than from its business-layer order.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    using Ixritec.ApplicationLayer.Documents.Orders.Filters;

    internal class CustomerListingProductFilterType : ConfigurationProductFilterType
    {
        internal CustomerListingProductFilterType()
            : base("CustomerListing")
        {
        }

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            return new CustomerListingProductFilter(editableOrderDraft);
        }
    }
}
