/*
 * Listing choice for one specific listing at one customer and sales team. The customer listing
 * filter creates these when the customer has two or more listings, one item per listing.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Listings;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class OneListingFilterItem : ListingFilterItem
    {
        private readonly Listing _listing;
        private readonly Customer _customer;
        private readonly SalesTeam _salesTeam;

        public OneListingFilterItem(Listing listing, Customer customer, SalesTeam salesTeam)
        {
            _listing = listing;
            _customer = customer;
            _salesTeam = salesTeam;
        }

        public override ListingFilterItemLabelType ItemLabelType
        {
            get { return ListingFilterItemLabelType.ListingName; }
        }

        /// <summary>
        /// Read from the listing on each access, so it reflects the listing object's current Name.
        /// </summary>
        public string ListingName
        {
            get { return _listing.Name; }
        }

        /// <summary>
        /// Adds two conditions to the same builder: first products listed at the customer for this
        /// single sales team, then products in this listing.
        /// </summary>
        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.FilterProductsListedAtCustomer(_customer, new[] {_salesTeam});
            filterBuilder.FilterProductsInListing(_listing);
        }
    }
}
