/*
 * A single-select filter over the customer's listings for one sales team, loaded once at
 * construction. Each entry applies itself to the builder through its own SetFilter, so the
 * per-entry logic lives in the ListingFilterItem subclasses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Listings;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public class HistoricalMonitoringCustomerListingProductFilter : HistoricalMonitoringProductOneFromManyFilter<ListingFilterItem>
	{
		internal HistoricalMonitoringCustomerListingProductFilter(Customer customer, SalesTeam salesTeam)
			: base(HistoricalMonitoringProductFilterType.CustomerListing, GetAvailableValues(customer, salesTeam), GetIsActive, ExecuteSetFilter)
		{
		}

		internal override bool HasAvailableItems => AvailableValues.Any();

		private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filterBuilder, ListingFilterItem listingFilterItem)
		{
			listingFilterItem.SetFilter(filterBuilder);
			return Task.FromResult(0);
		}

		private static IEnumerable<ListingFilterItem> GetAvailableValues(Customer customer, SalesTeam salesTeam)
		{
			var listingCollection = customer.GetListings(new[] { salesTeam });
			listingCollection.LoadItems();

			// Individual listings are offered only when there are at least two. With zero or one,
			// the choices are just All, Not and NotSpecified.
			var hasValidListings = listingCollection.Count() >= 2;

			var values = new List<ListingFilterItem>();
			values.Add(new AllListingFilterItem());
			values.Add(new NotListingFilterItem());
			if(hasValidListings)
			{
				values.AddRange(listingCollection.Select(listing => new OneListingFilterItem(listing)));
			}
			// NotSpecified is always added last, after any individual listings.
			values.Add(new NotSpecifiedListingFilterItem());

			return values;
		}

		/// <summary>
		/// Null and the NotSpecified entry are both inactive, so choosing NotSpecified applies
		/// nothing.
		/// </summary>
		private static bool GetIsActive(ListingFilterItem listingFilterItem)
		{
			return listingFilterItem != null && listingFilterItem.ItemLabelType != ListingFilterItemLabelType.NotSpecified;
		}
	}
}
