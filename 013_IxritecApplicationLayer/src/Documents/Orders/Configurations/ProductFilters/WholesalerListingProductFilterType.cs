/*
 * Product filter type named WholesalerListing that returns a WholesalerListingProductFilter.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    internal class WholesalerListingProductFilterType : ConfigurationProductFilterType
    {
        internal WholesalerListingProductFilterType() : base("WholesalerListing")
        {

        }

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            // Neither the filter parameter nor the draft affects the result; every call gets a new
            // filter.
            return new WholesalerListingProductFilter();
        }
    }
}
