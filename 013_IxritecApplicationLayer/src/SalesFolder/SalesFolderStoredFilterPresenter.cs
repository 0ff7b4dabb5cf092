/*
 * Stores and restores named sales-folder filter configurations as JSON under the configuration
 * name "SalesFolderFilters". It also tracks which stored filter was last used on the SalesFolder
 * screen. Saving serializes the sorting with only the active filters. Restoring deserializes that
 * value and pushes it back into the given filter objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.ApplicationLayer.SalesFolder.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixritec.ApplicationLayer.SalesFolder
{
	internal class SalesFolderStoredFilterPresenter : StoredFilterPresenterBase<SalesFolderScreenUsage>
	{
		protected override string ConfigurationName => "SalesFolderFilters";

		/// <summary>
		/// The deserialized record is renamed only when its last-used name equals the old name. It
		/// is returned to the base class either way.
		/// </summary>
		protected override object UpdateLastUsedSavedFilterNameAsync(string oldStoredFilterName, string newStoredFilterName, JObject lastUsedFilterJObject)
		{
			var lastUsedFilter = lastUsedFilterJObject.ToObject<SalesFolderLastUsedStoredFilters>(JsonSerializer);
			if (lastUsedFilter.LastUsedFilterInSalesFolder == oldStoredFilterName)
			{
				lastUsedFilter.LastUsedFilterInSalesFolder = newStoredFilterName;
			}

			return lastUsedFilter;
		}

		/// <summary>
		/// Records the name only when the usages include SalesFolder; otherwise the record is
		/// returned unchanged.
		/// </summary>
		protected override object SetLastUsedSavedFilterNameAsync(string storedFilterName, SalesFolderScreenUsage[] storedFilterScreenUsages, JObject lastUsedFilterJObject)
		{
			var lastUsedFilter = lastUsedFilterJObject.ToObject<SalesFolderLastUsedStoredFilters>(JsonSerializer);
			if (storedFilterScreenUsages.Contains(SalesFolderScreenUsage.SalesFolder))
			{
				lastUsedFilter.LastUsedFilterInSalesFolder = storedFilterName;
			}

			return lastUsedFilter;
		}

		/// <summary>
		/// Returns null for any usage other than SalesFolder.
		/// </summary>
		protected override string GetLastUsedStoredFilterName(SalesFolderScreenUsage storedFilterScreenUsage, JObject lastUsedFilterJObject)
		{
			string lastUsedFilterName = null;
			var lastUsedFilter = lastUsedFilterJObject.ToObject<SalesFolderLastUsedStoredFilters>(JsonSerializer);
			if (storedFilterScreenUsage == SalesFolderScreenUsage.SalesFolder)
			{
				lastUsedFilterName = lastUsedFilter.LastUsedFilterInSalesFolder;
			}

			return lastUsedFilterName;
		}

		internal async Task SaveFilterValuesAsync(string configurationName, SalesFolderDocumentSorting sorting, IEnumerable<SalesFolderFilterBase> filters)
		{
			await this.InitSavedFilterConfigurationRepositoryIfNeededAsync();
			// Inactive filters are left out, so a restore sees no entry for them.
			var jvalue = JObject.FromObject(new SerializedSalesFolderFilterValue(sorting, filters.Where(x => x.IsActive)), JsonSerializer);
			await AddNewStoredFilterAsyncInternal(configurationName, jvalue);
		}

		internal async Task RestoreFilterValuesAsync(string configurationName, IEnumerable<SalesFolderFilterBase> filters)
		{
			var storedFilter = await GetDeserializedFilter<SerializedSalesFolderFilterValue>(configurationName);
			await storedFilter.SetFilterValueAsync(filters);
		}

		internal async Task<SalesFolderDocumentSorting> GetSavedSortingAsync(string configurationName)
		{
			var storedFilter = await GetDeserializedFilter<SerializedSalesFolderFilterValue>(configurationName);
			return storedFilter.Sorting;
		}

		internal async Task<string> GetSavedFulltextAsync(string configurationName)
		{
			var storedFilter = await GetDeserializedFilter<SerializedSalesFolderFilterValue>(configurationName);
			return storedFilter.Fulltext;
		}

		/// <summary>
		/// Resets the filters by applying a value built with name-ascending sorting and no filters,
		/// the same shape a save with nothing active would produce.
		/// </summary>
		internal async Task RestoreFilterValuesToDefaultAsync(IEnumerable<SalesFolderFilterBase> filters)
		{
			var lastUsedFilter = new SerializedSalesFolderFilterValue(SalesFolderDocumentSorting.DocumentNameAscending, new List<SalesFolderFilterBase>());
			await lastUsedFilter.SetFilterValueAsync(filters);
		}
	}
}
