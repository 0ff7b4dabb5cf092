/*
 * Listing filter choice bound to one listing: it exposes the listing's name and applies two
 * builder filters.
 */
using Ixritec.BusinessLayer.Listings;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class OneListingFilterItem : ListingFilterItem
    {
        private readonly Listing _listing;


        public OneListingFilterItem(Listing listing)
        {
            _listing = listing;
        }

        public override ListingFilterItemLabelType ItemLabelType => ListingFilterItemLabelType.ListingName;


        public string ListingName => _listing.Name;


        public override void SetFilter(MonitoringProductCollectionFilterBuilder filterBuilder)
        {
            // Calls the listed-products filter first and then the per-listing filter for _listing.
            filterBuilder.FilterListedMonitoringProducts();
            filterBuilder.FilterProductsInListing(_listing);
        }
    }
}
