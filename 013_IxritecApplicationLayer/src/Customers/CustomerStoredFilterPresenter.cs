/*
 * Keeps the customer list filters in a stored-filter configuration and tracks which filter was
 * last used in each of four screen usages: Customers, AddToRoute, RoutePlanning and
 * RouteTemplates. The base class hands the three overrides the stored last-used JObject. Each
 * override turns it into LastUsedStoredFilters with the shared JsonSerializer, then reads or
 * changes its slots; the rename and set cases return the changed object. The internal methods save
 * a filter's full text, sorting and active filters under a name, and read each of those parts back
 * by that name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.ApplicationLayer.Customers.Filters;
using Newtonsoft.Json.Linq;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Stored filters for the customer lists, kept under the "CustomerFilters" configuration, with
    /// one last used filter per screen usage.
    /// </summary>
    internal class CustomerStoredFilterPresenter : StoredFilterPresenterBase<StoredFilterScreenUsage>
    {
        /// <summary>
        /// Name of the configuration under which all customer filters and their last-used names are
        /// kept.
        /// </summary>
        protected override string ConfigurationName => "CustomerFilters";

        /// <summary>
        /// Rename: every slot holding the old name takes the new one. For example, renaming A to B
        /// when Customers and RoutePlanning hold A changes those two slots and leaves the rest. The
        /// == comparison is ordinal and case-sensitive, and a null old name matches every null
        /// slot.
        /// </summary>
        protected override object UpdateLastUsedSavedFilterNameAsync(string oldStoredFilterName, string newStoredFilterName, JObject lastUsedFilterJObject)
        {
            var lastUsedFilter = lastUsedFilterJObject.ToObject<LastUsedStoredFilters>(JsonSerializer);
            if (lastUsedFilter.LastUsedFilterInCustomers == oldStoredFilterName)
            {
                lastUsedFilter.LastUsedFilterInCustomers = newStoredFilterName;
            }
            if (lastUsedFilter.LastUsedFilterInAddToRoute == oldStoredFilterName)
            {
                lastUsedFilter.LastUsedFilterInAddToRoute = newStoredFilterName;
            }
            if (lastUsedFilter.LastUsedFilterInRoutePlanning == oldStoredFilterName)
            {
                lastUsedFilter.LastUsedFilterInRoutePlanning = newStoredFilterName;
            }
            if (lastUsedFilter.LastUsedFilterInRouteTemplates == oldStoredFilterName)
            {
                lastUsedFilter.LastUsedFilterInRouteTemplates = newStoredFilterName;
            }

            return lastUsedFilter;
        }

        /// <summary>
        /// Each usage in the array gets the name, and unlisted usages keep their slot. An empty
        /// array returns the object unchanged, and a usage listed twice has no further effect.
        /// </summary>
        protected override object SetLastUsedSavedFilterNameAsync(string storedFilterName, StoredFilterScreenUsage[] storedFilterScreenUsages, JObject lastUsedFilterJObject)
        {
            var lastUsedFilter = lastUsedFilterJObject.ToObject<LastUsedStoredFilters>(JsonSerializer);
            if (storedFilterScreenUsages.Contains(StoredFilterScreenUsage.Customers))
            {
                lastUsedFilter.LastUsedFilterInCustomers = storedFilterName;
            }
            if (storedFilterScreenUsages.Contains(StoredFilterScreenUsage.AddToRoute))
            {
                lastUsedFilter.LastUsedFilterInAddToRoute = storedFilterName;
            }
            if (storedFilterScreenUsages.Contains(StoredFilterScreenUsage.RoutePlanning))
            {
                lastUsedFilter.LastUsedFilterInRoutePlanning = storedFilterName;
            }
            if (storedFilterScreenUsages.Contains(StoredFilterScreenUsage.RouteTemplates))
            {
                lastUsedFilter.LastUsedFilterInRouteTemplates = storedFilterName;
            }

            return lastUsedFilter;
        }

        protected override string GetLastUsedStoredFilterName(StoredFilterScreenUsage storedFilterScreenUsage, JObject lastUsedFilterJObject)
        {
            // Stays null both for a usage outside the four cases and for a slot that was never
            // set.
            string lastUsedFilterName = null;
            var lastUsedFilter = lastUsedFilterJObject.ToObject<LastUsedStoredFilters>(JsonSerializer);
            switch (storedFilterScreenUsage)
            {
                case StoredFilterScreenUsage.Customers:
                    lastUsedFilterName = lastUsedFilter.LastUsedFilterInCustomers;
                    break;
                case StoredFilterScreenUsage.AddToRoute:
                    lastUsedFilterName = lastUsedFilter.LastUsedFilterInAddToRoute;
                    break;
                case StoredFilterScreenUsage.RoutePlanning:
                    lastUsedFilterName = lastUsedFilter.LastUsedFilterInRoutePlanning;
                    break;
                case StoredFilterScreenUsage.RouteTemplates:
                    lastUsedFilterName = lastUsedFilter.LastUsedFilterInRouteTemplates;
                    break;
            }

            return lastUsedFilterName;
        }

        /// <summary>
        /// Only active filters are saved, together with the full-text term and the sorting.
        /// </summary>
        internal async Task SaveFilterValuesAsync(string configurationName, string fulltext, CustomerSorting sorting, IEnumerable<CustomerFilter> filters)
        {
            // Awaited before serializing and adding, so the add never starts before it completes.
            await this.InitSavedFilterConfigurationRepositoryIfNeededAsync();
            // For example, of five filters with two active, the serialized value holds just those
            // two.
            var jvalue = JObject.FromObject(new SerializedCustomerFilterValue(fulltext, sorting, filters.Where(x => x.IsActive)), JsonSerializer);
            await AddNewStoredFilterAsyncInternal(configurationName, jvalue);
        }

        internal async Task RestoreFilterValuesAsync(string configurationName, IEnumerable<CustomerFilter> filters)
        {
            // Each of these three readers fetches and deserializes the stored value anew, and
            // nothing is kept between calls. Restoring filters, sorting and full text for one name
            // therefore reads it three times.
            var storedFilter = await GetDeserializedFilter<SerializedCustomerFilterValue>(configurationName);
            await storedFilter.SetFilterValue(filters);
        }

        internal async Task<CustomerSorting> GetSavedSortingAsync(string configurationName)
        {
            var storedFilter = await GetDeserializedFilter<SerializedCustomerFilterValue>(configurationName);
            return storedFilter.Sorting;
        }

        internal async Task<string> GetSavedFulltextAsync(string configurationName)
        {
            var storedFilter = await GetDeserializedFilter<SerializedCustomerFilterValue>(configurationName);
            return storedFilter.Fulltext;
        }
    }
}
