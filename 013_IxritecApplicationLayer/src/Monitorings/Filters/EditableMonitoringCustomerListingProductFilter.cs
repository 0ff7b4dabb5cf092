/*
 * Filters monitoring products by customer listing. The available items are built once, from the
 * customer's listings for the given sales team, and are held as listing filter item objects.
 * Applying a selection hands the builder to the chosen item, which adds its own condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringCustomerListingProductFilter : EditableMonitoringProductOneFromManyFilter<ListingFilterItem>
    {
        internal EditableMonitoringCustomerListingProductFilter(Customer customer, SalesTeam salesTeam) 
            : base(EditableMonitoringProductFilterType.CustomerListing, GetAvailableValues(customer, salesTeam), GetIsActive, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => AvailableValues.Any();

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filterBuilder, ListingFilterItem listingFilterItem)
        {
            // Each item type decides its own condition, so this class needs no switch over item
            // kinds.
            listingFilterItem.SetFilter(filterBuilder);
            return Task.FromResult(0);
        }

        private static IEnumerable<ListingFilterItem> GetAvailableValues(Customer customer, SalesTeam salesTeam)
        {
            // The customer is dereferenced directly, so it must be non-null. Only listings for
            // this one sales team are loaded.
            BusinessLayer.Listings.ListingCollection listingCollection = customer.GetListings(new List<SalesTeam> { salesTeam });
            listingCollection.LoadItems();

            // Entries for individual listings are offered only when there are at least two, since
            // with a single listing they would duplicate the "all listed" choice.
            bool hasMultipleListing = listingCollection.Count() >= 2;

            List<ListingFilterItem> listingFilterItems = new List<ListingFilterItem>();
            listingFilterItems.Add(new AllListingFilterItem());
            listingFilterItems.Add(new NotListingFilterItem());
            // The order is All, Not, one entry per listing, then NotSpecified. For example, one
            // listing gives three items and three listings give six.
            if (hasMultipleListing)
            {
                listingFilterItems.AddRange(listingCollection.Select(listing => new OneListingFilterItem(listing)).ToList());
            }
            listingFilterItems.Add(new NotSpecifiedListingFilterItem());
            return listingFilterItems;
        }

        private static bool GetIsActive(ListingFilterItem listingFilterItem)
        {
            // The NotSpecified item, like a null item, leaves the filter inactive.
            return listingFilterItem != null && listingFilterItem.ItemLabelType != ListingFilterItemLabelType.NotSpecified;
        }
    }
}
