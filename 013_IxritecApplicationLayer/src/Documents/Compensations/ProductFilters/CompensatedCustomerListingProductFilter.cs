/*
 * Offers the customer's listings for one sales team as a single-choice product filter.
 * GetAvailableValues loads the listings once, at construction, and wraps them in ListingFilterItem
 * objects. When the base SetFilter runs with an active value, ExecuteSetFilter hands the builder
 * to that item, which adds its own conditions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class CompensatedCustomerListingProductFilter : CompensatedProductOneFromManyFilter<ListingFilterItem>
    {
        internal CompensatedCustomerListingProductFilter(Customer customer, SalesTeam salesTeam)
            : base(
                CompensatedProductFilterType.CustomerListing,
                GetAvailableValues(customer, salesTeam),
                GetIsActive,
                ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filterBuilder,
            ListingFilterItem listingFilterItem)
        {
            listingFilterItem.SetFilter(filterBuilder);

            return Task.FromResult(0);
        }

        private static IEnumerable<ListingFilterItem> GetAvailableValues(Customer customer, SalesTeam salesTeam)
        {
            // customer is dereferenced here, so this filter needs a non-null customer, unlike the
            // campaign filter.
            var listingCollection = customer.GetListings(new[] {salesTeam});
            listingCollection.LoadItems();

            // A single listing is not offered on its own. With one listing the result is All, told
            // there is not more than one, plus NotSpecified. With three it is All, the three
            // listings, then NotSpecified. The list always has at least two items, so
            // HasAvailableItems is always true.
            var hasMoreThanOne = listingCollection.Count() >= 2;

            var listingFilterItems = new List<ListingFilterItem>();
            listingFilterItems.Add(new AllListingFilterItem(customer, salesTeam, hasMoreThanOne));
            if (hasMoreThanOne)
            {
                listingFilterItems.AddRange(listingCollection
                    .Select(listing => new OneListingFilterItem(listing, customer, salesTeam))
                    .ToList());
            }
            listingFilterItems.Add(new NotSpecifiedListingFilterItem());

            return listingFilterItems;
        }

        /// <summary>
        /// NotSpecified counts as no selection, the same as null, so SetFilter returns false and
        /// leaves the builder alone.
        /// </summary>
        private static bool GetIsActive(ListingFilterItem listingFilterItem)
        {
            return listingFilterItem != null && 
                (listingFilterItem.ItemLabelType != ListingFilterItemLabelType.NotSpecified);
        }
    }
}
