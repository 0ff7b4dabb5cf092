/*
 * A listing choice for one listing, exposing the listing and sales team names for display. When
 * applied, it restricts products to that listing and to those listed at the stored customer for
 * the stored sales teams.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Listings;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products.Filters {
    public class OneListingFilterItem : ListingFilterItem {
        #region fields 
        private readonly Listing _listing;
        private readonly Customer _customer;
        private readonly IEnumerable<SalesTeam> _salesTeams;
        #endregion

        #region constructors
        public OneListingFilterItem(Listing listing, Customer customer, IEnumerable<SalesTeam> salesTeams) {
            _listing = listing;
            _customer = customer;
            _salesTeams = salesTeams;
        }
        #endregion

        #region properties
        public override ListingFilterItemLabelType ItemLabelType => ListingFilterItemLabelType.ListingName;
        public string ListingName => _listing.Name;
        public string SalesTeamName => _listing.SalesTeamName;
        #endregion

        #region methods
        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder) {
            // Both restrictions go onto the same builder on each call. They use the listing,
            // customer and sales teams fixed at construction.
            filterBuilder.FilterProductsInListing(_listing);
            filterBuilder.FilterProductsListedAtCustomer(_customer, _salesTeams);
        }
        #endregion
    }
}
