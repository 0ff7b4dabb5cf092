/*
 * Builds the sales folder document list for a user, a campaign or a customer, and manages the
 * filters, sorting and saved filter configurations behind it. Each constructor supplies two
 * accessor delegates, and the private constructor fetches one document collection up front that
 * every later load reuses. Filters are created lazily in a fixed order: category, label, full
 * text. A document request first turns them into a filter builder, then loads and sorts on the
 * task scheduler, and finally may narrow by category in memory. Saved configurations go through a
 * stored filter presenter, and the in-memory list is kept in step after each persisted change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesFolder.Filters;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder
{
	public class OcbSalesFolderPresenter: SalesFolderPresenterBase
	{
		/// <summary>
		/// Owner of the documents; used to build each document wrapper and to initialise the label
		/// filter.
		/// </summary>
		private readonly User _user;
		/// <summary>
		/// Re-invoked each time a new set of empty filters is built, so every filter gets its own
		/// collection instance rather than sharing _documentCollection.
		/// </summary>
		private readonly Func<SalesFolderDocumentCollection> _getDocumentCollectionFunc;
		private readonly Func<SalesFolderLabelNodeCollection> _getLabelNodeCollectionFunc;
		/// <summary>
		/// Fetched once in the constructor and reloaded by every GetDocumentsAsync call with the
		/// current filter and sorting builders.
		/// </summary>
		private readonly SalesFolderDocumentCollection _documentCollection;
		private readonly SalesFolderStoredFilterPresenter _salesFolderStoredFilterPresenter;
		/// <summary>
		/// Null until first needed or until SetFilters replaces it; CreateFiltersIfNeededAsync
		/// fills it with the default set.
		/// </summary>
		private IEnumerable<SalesFolderFilterBase> _filters;
		/// <summary>
		/// Holds the enum's default value until SetSorting is called; saved with configurations and
		/// used when loading documents.
		/// </summary>
		private SalesFolderDocumentSorting _sorting;
		/// <summary>
		/// Null until first requested; once built, its first entry is always the unnamed Default
		/// configuration.
		/// </summary>
		private List<AvailableFilterConfiguration<AvailableFilterType>> _availableFilterConfigurations;

		internal OcbSalesFolderPresenter(User user)
			: this(user,
				() => user.BlUser.SalesFolderDocuments,
				() => user.BlUser.SalesFolderLabelNodes)
		{
		}

		internal OcbSalesFolderPresenter(User user, Campaigns.Campaign campaign)
			: this(user,
				() => campaign.BlCampaign.GetSalesFolderDocuments(user.BlUser),
				() => campaign.BlCampaign.GetSalesFolderLabelNodes(user.BlUser))
		{
		}

		internal OcbSalesFolderPresenter(User user, Customer customer)
			: this(user,
				() => customer.BlCustomer.GetSalesFolderDocuments(user.BlUser),
				() => customer.BlCustomer.GetSalesFolderLabelNodes(user.BlUser))
		{
		}

		private OcbSalesFolderPresenter(User user,
			Func<SalesFolderDocumentCollection> getSalesFolderDocumentCollectionFunc,
			Func<SalesFolderLabelNodeCollection> getSalesFolderLabelNodeCollectionFunc)
		{
			_user = user;
			_getDocumentCollectionFunc = getSalesFolderDocumentCollectionFunc;
			_getLabelNodeCollectionFunc = getSalesFolderLabelNodeCollectionFunc;
			// Evaluated here, not lazily, so the collection exists before any load and the same
			// instance is reused for every request.
			_documentCollection = _getDocumentCollectionFunc();
			_salesFolderStoredFilterPresenter = new SalesFolderStoredFilterPresenter();
		}

		public async Task<IEnumerable<SalesFolderFilterBase>> GetFiltersAsync()
		{
			await CreateFiltersIfNeededAsync();
			return _filters;
		}

		/// <summary>
		/// First throws if no filter of the requested type is in _filters, and the cast throws if T
		/// does not match the stored filter's class.
		/// </summary>
		public async Task<T> GetFilterAsync<T>(SalesFolderFilterItemType filterType) where T : SalesFolderFilterBase
		{
			await CreateFiltersIfNeededAsync();
			return (T)_filters.First(x => x.Type == filterType);
		}

		public async Task<SalesFolderDocumentListPresenter> GetSalesFolderDocumentsAsync()
		{
			// The previous list presenter is disposed before a new one replaces it.
			CurrentSalesFolderDocumentListPresenter?.Dispose();
			var documentHighlightingInDays = await GetHighlightingPeriodInDaysAsync();
			var filterBuilder = await CreateFilterBuilderAsync();
			// Filters run in two stages: the builder filters during the load, and the category
			// filter is then applied to the loaded list.
			var documents = await GetDocumentsAsync(documentHighlightingInDays, filterBuilder);
			documents = await FilterByCategoryAsync(documents);
			CurrentSalesFolderDocumentListPresenter = new SalesFolderDocumentListPresenter(_user, documents, documentHighlightingInDays);
			return CurrentSalesFolderDocumentListPresenter;
		}

		public void SetSorting(SalesFolderDocumentSorting sorting)
		{
			_sorting = sorting;
		}

		public void SetFilters(IEnumerable<SalesFolderFilterBase> filters)
		{
			_filters = filters;
		}

		public async Task<List<AvailableFilterConfiguration<AvailableFilterType>>> GetAvailableFilterConfigurationsAsync()
		{
			await InitAvailableFilterConfigurationsIfNeededAsync();
			return _availableFilterConfigurations;
		}

		/// <summary>
		/// Returns a fresh filter set and leaves the presenter's own _filters untouched; only
		/// Custom configurations get stored values restored, others stay empty.
		/// </summary>
		public async Task<IEnumerable<SalesFolderFilterBase>> GetFilterConfigurationAsync(AvailableFilterConfiguration<AvailableFilterType> configuration)
		{
			var filterConfiguration = await CreateEmptyFiltersAsync();
			if (configuration.Type == AvailableFilterType.Custom)
			{
				await _salesFolderStoredFilterPresenter.RestoreFilterValuesAsync(configuration.Name, filterConfiguration);
			}
			return filterConfiguration;
		}

		public async Task<SalesFolderDocumentSorting> GetFilterConfigurationSortingAsync(AvailableFilterConfiguration<AvailableFilterType> configuration)
		{
			// Non-custom configurations always report name-ascending sorting, because nothing is
			// stored for them.
			var sorting = SalesFolderDocumentSorting.DocumentNameAscending;
			if (configuration.Type == AvailableFilterType.Custom)
			{
				sorting = await _salesFolderStoredFilterPresenter.GetSavedSortingAsync(configuration.Name);
			}
			return sorting;
		}

		public async Task SetLastUsedSavedFilterNameAsync(AvailableFilterConfiguration<AvailableFilterType> configuration)
		{
			await SetLastUsedFilterConfigurationAsync(configuration);
		}

		public async Task SaveFilterConfigurationAsync(AvailableFilterConfiguration<AvailableFilterType> configuration)
		{
			await SaveFilterConfigurationInternalAsync(configuration);
		}

		/// <summary>
		/// The list is initialised before the add, so stored configurations are loaded first and
		/// the new entry is appended after them. Saving then persists the current _filters and
		/// _sorting under the new name and marks it last used.
		/// </summary>
		public async Task CreateFilterConfigurationAsync(string name)
		{
			await InitAvailableFilterConfigurationsIfNeededAsync();
			var newFilterConfiguration = new AvailableFilterConfiguration<AvailableFilterType>
			{
				Name = name,
				Type = AvailableFilterType.Custom
			};
			_availableFilterConfigurations.Add(newFilterConfiguration);
			await SaveFilterConfigurationInternalAsync(newFilterConfiguration);
		}

		public async Task RenameFilterAsync(AvailableFilterConfiguration<AvailableFilterType> configuration, string newConfigurationName)
		{
			// The store is updated first, while configuration.Name still holds the old name it is
			// keyed by.
			await _salesFolderStoredFilterPresenter.RenameStoredFilterAsync(configuration.Name, newConfigurationName);
			configuration.Name = newConfigurationName;
		}

		/// <summary>
		/// Expects the configuration list to have been loaded, since it removes the entry from
		/// _availableFilterConfigurations.
		/// </summary>
		public async Task DiscardFilterAsync(AvailableFilterConfiguration<AvailableFilterType> configuration)
		{
			await _salesFolderStoredFilterPresenter.DiscardStoredFilterAsync(configuration.Name);
			_availableFilterConfigurations.Remove(configuration);
		}

		public async Task ToggleFilterPinnedAsync(AvailableFilterConfiguration<AvailableFilterType> configuration)
		{
			await _salesFolderStoredFilterPresenter.ToggleFilterPinnedAsync(configuration.Name);
			configuration.IsPinned = !configuration.IsPinned;
		}

		private async Task SetLastUsedFilterConfigurationAsync(AvailableFilterConfiguration<AvailableFilterType> configuration)
		{
			await _salesFolderStoredFilterPresenter.SetLastUsedSavedFilterNameAsync(configuration.Name, SalesFolderScreenUsage.SalesFolder);
			// Exactly one configuration ends up flagged LastUsed. This iterates
			// _availableFilterConfigurations, so the list must already be initialised.
			_availableFilterConfigurations.ForEach(x => x.LastUsed = false);
			configuration.LastUsed = true;
		}

		private async Task InitAvailableFilterConfigurationsIfNeededAsync()
		{
			if (_availableFilterConfigurations == null)
			{
				_availableFilterConfigurations =
					new List<AvailableFilterConfiguration<AvailableFilterType>>
					{
						new AvailableFilterConfiguration<AvailableFilterType>
						{
							Type = AvailableFilterType.Default
						}
					};
				_availableFilterConfigurations.AddRange(await _salesFolderStoredFilterPresenter.GetStoredFiltersAsync(SalesFolderScreenUsage.SalesFolder));
			}
		}

		private async Task SaveFilterConfigurationInternalAsync(AvailableFilterConfiguration<AvailableFilterType> newFilterConfiguration)
		{
			await CreateFiltersIfNeededAsync();
			await _salesFolderStoredFilterPresenter.SaveFilterValuesAsync(newFilterConfiguration.Name, _sorting, _filters);
			await SetLastUsedFilterConfigurationAsync(newFilterConfiguration);
		}

		private async Task CreateFiltersIfNeededAsync()
		{
			if (_filters == null)
			{
				_filters = await CreateEmptyFiltersAsync();
			}
		}

		private async Task<IEnumerable<SalesFolderFilterBase>> CreateEmptyFiltersAsync()
		{
			var categoryFilter = new SalesFolderCategoryFilter();
			// Each delegate call fetches a new collection. The full-text filter also receives the
			// document delegate itself, so it can fetch more collections later.
			var labelFilter = new SalesFolderLabelFilter(_getDocumentCollectionFunc(), _getLabelNodeCollectionFunc());
			var fullTextSearchFilter = new OcbSalesFolderFullTextSearchFilter(_getDocumentCollectionFunc(),
				_getLabelNodeCollectionFunc(),
				_getDocumentCollectionFunc);
			// Only the label filter needs asynchronous setup for the user before the set is
			// returned.
			await labelFilter.InitFilterAsync(_user);
			// The order matters: CreateFilterBuilderAsync visits filters in this order and may
			// stop early.
			return new List<SalesFolderFilterBase>
			{
				categoryFilter,
				labelFilter,
				fullTextSearchFilter
			};
		}

		private async Task<List<SalesFolderDocument>> FilterByCategoryAsync(List<SalesFolderDocument> filteredDocuments)
		{
			var fullTextFilter = await GetFilterAsync<OcbSalesFolderFullTextSearchFilter>(SalesFolderFilterItemType.FullTextSearch);
			var categoryFilter = await GetFilterAsync<SalesFolderCategoryFilter>(SalesFolderFilterItemType.Category);
			// An active full-text search overrides the category filter, so the in-memory category
			// pass is skipped.
			if (!fullTextFilter.IsActive && categoryFilter.IsActive)
			{
				filteredDocuments = await categoryFilter.FilterByCategoryAsync(filteredDocuments);
			}
			return filteredDocuments;
		}

		private async Task<SalesFolderDocumentCollectionFilterBuilder> CreateFilterBuilderAsync()
		{
			await CreateFiltersIfNeededAsync();
			var filterBuilder = new SalesFolderDocumentCollectionFilterBuilder();
			foreach (var filter in _filters)
			{
				// A filter returns true to stop the loop, so the filters after it add nothing to
				// the builder.
				var shouldBreakCycle = await filter.SetFilterAsync(filterBuilder);
				if (shouldBreakCycle)
				{
					break;
				}
			}
			return filterBuilder;
		}

		private async Task<List<SalesFolderDocument>> GetDocumentsAsync(int documentHighlightingInDays, SalesFolderDocumentCollectionFilterBuilder filterBuilder)
		{
			var filteredDocuments = new List<SalesFolderDocument>();
			// Loading and wrapping run inside the scheduled delegate. The list is filled there and
			// returned only after the scheduled work completes, in the order the collection
			// enumerates.
			await CustomTaskScheduler.Schedule(
				() =>
				{
					_documentCollection.LoadItems(filterBuilder, CreateSortingBuilderInternal(_sorting));
					foreach (var documentBl in _documentCollection)
					{
						var document = SalesFolderDocumentFactory.Create(_user, documentBl, documentHighlightingInDays);
						filteredDocuments.Add(document);
					}
				});
			return filteredDocuments;
		}
	}
}
