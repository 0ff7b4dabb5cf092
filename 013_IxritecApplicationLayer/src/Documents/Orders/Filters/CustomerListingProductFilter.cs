/*
 * Builds the customer listing filter for an order draft by loading the customer's listings for the
 * order's sales team. These become listing filter items: an All entry, one entry per listing when
 * there are two or more, and an optional Not specified entry. Applying a selection runs that
 * item's SetFilter through CustomTaskScheduler. The filter is active only when a selected item
 * differs from the item flagged as the empty value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Listings;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    public class CustomerListingProductFilter : OrderProductOneFromManyFilter<ListingFilterItem>
    {
        internal CustomerListingProductFilter(EditableOrderDraft orderDraft)
            : base(OrderProductFilterType.CustomerListing, GetAvailableValues(orderDraft), null, ExecuteSetFilter) { }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// The first item whose RepresentsEmptyValue is true, or null if none is.
        /// </summary>
        private ListingFilterItem EmptyValueFilterItem
        {
            get { return AvailableValues.FirstOrDefault(filterItem => filterItem.RepresentsEmptyValue); }
        }

        private static async Task ExecuteSetFilter(ProductCollectionFilterBuilder filterBuilder, Order order, ListingFilterItem listingFilterItem)
        {
            // The item's SetFilter runs as a scheduled task that is awaited, so the builder is
            // complete once this task finishes.
            await CustomTaskScheduler.Schedule(() => listingFilterItem.SetFilter(filterBuilder, order));
        }

        private static IEnumerable<ListingFilterItem> GetAvailableValues(EditableOrderDraft orderDraft)
        {
            List<ListingFilterItem> result;

            var order = orderDraft.BlOrder;

            var customerListingCollection = order.Customer.GetListings(new[] { order.SalesTeam });

            customerListingCollection.LoadItems();

            // Drafts that base products on the customer listing type defer to the sales-team
            // listing mode; other drafts always get every filter including Not specified.
            if (orderDraft.BlOrderDraft.HasProductsBasedOnCustomerListingType)
            {
                result = GetFiltersBasedOnCustomerListingType(customerListingCollection, order);
            }
            else
            {
                result = GetAllFilters(customerListingCollection, true);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list when there are no listings. Hard listing adds filters only for two
        /// or more listings, without Not specified, so All marks the empty value. Soft listing adds
        /// every filter with Not specified. Any other mode adds nothing.
        /// </summary>
        private static List<ListingFilterItem> GetFiltersBasedOnCustomerListingType(ListingCollection iListingCollection, Order order) 
        {
            var itemFilters = new List<ListingFilterItem>();

            if (iListingCollection.Count > 0)
            {
                CustomerSTData stData = order.Customer.GetSTData(order.SalesTeam);

                if (stData.IsUsingHardListing)
                {
                    if (iListingCollection.Count > 1)
                    {
                        itemFilters = GetAllFilters(iListingCollection, false);
                    }
                }
                else if (stData.IsUsingSoftListing)
                {
                    itemFilters = GetAllFilters(iListingCollection, true);
                }
            }

            return itemFilters;
        }

        private static List<ListingFilterItem> GetAllFilters(ListingCollection iListingCollection, bool insertNotSpecified) 
        {
            var itemFilters = new List<ListingFilterItem>();

            // Example: three listings give All labelled AllListedProducts plus three
            // single-listing items, and five entries with Not specified. One listing gives only
            // All labelled ListedProductsOnly, plus Not specified if requested.
            bool hasMultipleCustomerListings = iListingCollection.Count >= 2;

            // All represents the empty value only when no Not specified entry follows.
            itemFilters.Add(new AllListingFilterItem(hasMultipleCustomerListings, !insertNotSpecified));

            if (hasMultipleCustomerListings)
            {
                itemFilters.AddRange(from listing in iListingCollection select new OneListingFilterItem(listing, false));
            }

            if (insertNotSpecified)
            {
                itemFilters.Add(new NotSpecifiedListingFilterItem(true));
            }

            return itemFilters;
        }

        /// <summary>
        /// Selects the first entry, which is the All item in any list built here. Nothing happens
        /// on an empty list.
        /// </summary>
        internal void SetPositiveValue()
        {
            if (AvailableValues.Any())
            {
                Value = AvailableValues.First();
                RaiseValueChanged();
            }
        }

        public override bool IsActive
        {
            // A null EmptyValueFilterItem never equals a selected item, so any selection is active
            // then.
            get { return Value != null && !Value.Equals(EmptyValueFilterItem); }
        }
    }
}
