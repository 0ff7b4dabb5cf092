/*
 * An order-product filter entry that stands for one listing: it shows the listing's name and, when
 * applied, narrows products to that listing and to those listed at the order's customer.
 */
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Listings;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// OneListingFilterItem
    /// </summary>
    public class OneListingFilterItem : ListingFilterItem
    {
        #region Fields

        /// <summary>
        /// ListingName reads Name from this, so it must not be null.
        /// </summary>
        private readonly Listing _listing;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="listing">listing</param>
        /// <param name="representsEmptyValue">represents Empty Value</param>
        public OneListingFilterItem(Listing listing, bool representsEmptyValue)
        {
            _listing = listing;
            // Getter-only auto-property, so this constructor is the only place it is set.
            RepresentsEmptyValue = representsEmptyValue;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// get ListingFilterItemLabelType
        /// </summary>
        public override ListingFilterItemLabelType ItemLabelType
        {
            // Unlike the not-specified item, this label marks an entry that carries a listing
            // name.
            get { return ListingFilterItemLabelType.ListingName; }
        }

        /// <summary>
        /// Listing Name
        /// </summary>
        public string ListingName
        {
            get { return _listing.Name; }
        }

        /// <summary>
        /// represents Empty Value
        /// </summary>
        public override bool RepresentsEmptyValue
        {
            get;
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Set Filter
        /// </summary>
        /// <param name="filterBuilder">filterBuilder</param>
        /// <param name="order">order</param>
        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder, Order order)
        {
            filterBuilder.FilterProductsInListing(_listing);
            // Both restrictions go on the same builder; the customer one gets a one-element array
            // holding only the order's sales team.
            filterBuilder.FilterProductsListedAtCustomer(order.Customer, new[] { order.SalesTeam });
        }
        #endregion
    }
}
