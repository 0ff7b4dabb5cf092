/*
 * Builds the customer listing filter. Its choices are an "all listings" item, the individual
 * listings when there are two or more, and a trailing "not specified" item. Applying a choice is
 * delegated to the item itself, so each ListingFilterItem subclass decides how the product filter
 * builder is restricted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products.Filters
{
        public class CustomerListingProductFilter : ProductOneFromManyFilter<ListingFilterItem>
        {
                #region C''tor

                internal CustomerListingProductFilter(Customer customer, IEnumerable<SalesTeam> salesTeams)
                        : base(ProductFilterType.CustomerListing, GetAvailableValues(customer, salesTeams), GetIsActive, ExecuteSetFilter)
                {
                }

                #endregion

                #region Properties

                internal override Boolean HasAvailableItems
                {
                        get { return AvailableValues.Any(); }
                }

                #endregion

                #region Private methods

                private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filterBuilder, ListingFilterItem listingFilterItem)
                {
                        // Each item type applies its own rule. Keeping that logic in the items
                        // means this method needs no branching on the item type.
                        listingFilterItem.SetFilter(filterBuilder);
                        return Task.FromResult(0);
                }

                private static IEnumerable<ListingFilterItem> GetAvailableValues(Customer customer, IEnumerable<SalesTeam> salesTeams)
                {
                        var listings = customer.GetListings(salesTeams);
                        // The items must be loaded before Count and Select can see them.
                        listings.LoadItems();

                        // Example: 3 listings give All, 3 single-listing items and NotSpecified, 5
                        // items in total. With 1 listing or none there are only 2 items, All
                        // labeled with the listing name and NotSpecified.
                        var hasMultipleListings = listings.Count() >= 2;

                        var listingFilterItem = new List<ListingFilterItem>();

                        listingFilterItem.Add(new AllListingFilterItem(customer, salesTeams, hasMultipleListings));

                        if (hasMultipleListings)
                        {
                                listingFilterItem.AddRange(listings.Select(listing => new OneListingFilterItem(listing, customer, salesTeams)).ToList());
                        }

                        // NotSpecified is always present and always last, whatever the number of
                        // listings.
                        listingFilterItem.Add(new NotSpecifiedListingFilterItem());

                        return listingFilterItem;
                }

                private static Boolean GetIsActive(ListingFilterItem listingFilterItem)
                {
                        // The "not specified" item counts as no selection, just like null.
                        return ((listingFilterItem != null) && (listingFilterItem.ItemLabelType != ListingFilterItemLabelType.NotSpecified));
                }

                #endregion
        }
}
