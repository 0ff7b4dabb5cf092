/*
 * Listing choice meaning no listing is selected. Its SetFilter adds nothing, and the customer
 * listing filter treats its label as inactive.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class NotSpecifiedListingFilterItem : ListingFilterItem
    {
        public override ListingFilterItemLabelType ItemLabelType
        {
            get { return ListingFilterItemLabelType.NotSpecified; }
        }

        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder)
        {
        }
    }
}
