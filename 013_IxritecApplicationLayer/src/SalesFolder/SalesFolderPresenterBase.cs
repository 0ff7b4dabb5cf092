/*
 * Gives the sales-folder presenters shared helpers. These cover a lazily cached highlighting
 * period, a mapping from sort options to sorting builders, and persisted view settings. The list
 * display type is saved under one global key. The label filter type and the list filter are saved
 * under keys suffixed with the current activity id, so each activity keeps its own values. A
 * static list presenter is shared by all derived instances and is disposed through Dispose.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder
{
	public abstract class SalesFolderPresenterBase
	{
		protected const string SalesFolderListFilter = "SalesFolderListFilter";
		protected const string SalesFolderListDisplayType = "SalesFolderListDisplayType";
		protected const string SalesFolderListLabelFilterType = "SalesFolderListLabelFilterType";

		/// <summary>
		/// Static, so one instance is shared by every presenter derived from this class.
		/// </summary>
		protected static SalesFolderDocumentListPresenter CurrentSalesFolderDocumentListPresenter;
		private int? _highlightingPeriodInDays = null;

		/// <summary>
		/// The first call asks the repository and caches the answer per instance. Later calls
		/// return the cached value even when it is 0, because HasValue is then true.
		/// </summary>
		protected async Task<int> GetHighlightingPeriodInDaysAsync()
		{
			if (!_highlightingPeriodInDays.HasValue)
			{
				var repository = new SalesFolderRepository();
				var highlightingPeriod = await repository.GetSalesFolderDocumentHighlightingPeriodInDaysAsync();
				_highlightingPeriodInDays = highlightingPeriod;
			}
			return _highlightingPeriodInDays.Value;
		}

		/// <summary>
		/// Every option except name-ascending adds name-ascending as a second key to order items
		/// that tie. An option missing from the switch gives a builder with no sorting added.
		/// </summary>
		protected SalesFolderDocumentSortingBuilder CreateSortingBuilderInternal(SalesFolderDocumentSorting sorting)
		{
			SalesFolderDocumentSortingBuilder sortingBuilder = new SalesFolderDocumentSortingBuilder();

			switch (sorting)
			{
				case SalesFolderDocumentSorting.DocumentNameAscending:
					sortingBuilder.AddSortingByDocumentName(SortingDirection.Ascending);
					break;

				case SalesFolderDocumentSorting.DocumentSizeAscending:
					sortingBuilder.AddSortingByDocumentSize(SortingDirection.Ascending);
					sortingBuilder.AddSortingByDocumentName(SortingDirection.Ascending);
					break;

				case SalesFolderDocumentSorting.DocumentSizeDescending:
					sortingBuilder.AddSortingByDocumentSize(SortingDirection.Descending);
					sortingBuilder.AddSortingByDocumentName(SortingDirection.Ascending);
					break;				
				case SalesFolderDocumentSorting.DocumentLastChangeDescending:
					sortingBuilder.AddSortingByDocumentLastChange(SortingDirection.Descending);
					sortingBuilder.AddSortingByDocumentName(SortingDirection.Ascending);
					break;				
				case SalesFolderDocumentSorting.DocumentValidTillChangeAscending:
					sortingBuilder.AddSortingByDocumentValidTill(SortingDirection.Ascending);
					sortingBuilder.AddSortingByDocumentName(SortingDirection.Ascending);
					break;
			}
			return sortingBuilder;
		}

		/// <summary>
		/// Appends the activity id to the key, so key "SalesFolderListFilter" with activity 42
		/// becomes "SalesFolderListFilter42". Without a current activity or id, the bare key is
		/// used.
		/// </summary>
		protected static string GetKeyWithCurrentActivityId(string key)
		{
			var customerActivity = ApplicationSessionContext.Instance.CurrentCustomerActivity;
			var currentActivityId = customerActivity != null && customerActivity.ActivityInternalId != null ? customerActivity.ActivityInternalId.Value.ToString() : string.Empty;
			return key + currentActivityId;
		}

		public void Dispose()
		{
			CurrentSalesFolderDocumentListPresenter?.Dispose();
		}

		/// <summary>
		/// Defaults to Catalog when nothing is stored. A stored value that is not an integer makes
		/// int.Parse throw.
		/// </summary>
		public SalesFolderDocumentListDisplayType GetSavedListDisplayType()
		{
			var displayType = SalesFolderDocumentListDisplayType.Catalog;

			// Read from the global key, not the per-activity key, so every activity shares one
			// display type.
			var storedTypeText = ApplicationSettings.GetSettingAsString(SalesFolderListDisplayType);
			if (!string.IsNullOrEmpty(storedTypeText))
			{
				displayType = (SalesFolderDocumentListDisplayType)int.Parse(storedTypeText);
			}

			return displayType;
		}

		/// <summary>
		/// Defaults to List when nothing is stored for the current activity.
		/// </summary>
		public SalesFolderDocumentLabelFilterType GetSavedLabelFilterType()
		{
			var displayType = SalesFolderDocumentLabelFilterType.List;

			var filterTypeKey = GetKeyWithCurrentActivityId(SalesFolderListLabelFilterType);
			var storedFilterTypeText = ApplicationSettings.GetSettingAsString(filterTypeKey);
			if (!string.IsNullOrEmpty(storedFilterTypeText))
			{
				displayType = (SalesFolderDocumentLabelFilterType)int.Parse(storedFilterTypeText);
			}

			return displayType;
		}

		public void SaveDisplayType(SalesFolderDocumentListDisplayType displayType)
		{
			ApplicationSettings.SetSettingAsString(SalesFolderListDisplayType, ((int)displayType).ToString());
		}

		public void SaveLabelFilterType(SalesFolderDocumentLabelFilterType displayType)
		{
			var filterTypeKey = GetKeyWithCurrentActivityId(SalesFolderListLabelFilterType);
			ApplicationSettings.SetSettingAsString(filterTypeKey, ((int)displayType).ToString());
		}

		public IEnumerable<SalesFolderDocumentSorting> GetAvailableSortingOptions()
		{
			return new List<SalesFolderDocumentSorting> {
					  SalesFolderDocumentSorting.DocumentNameAscending,
					  SalesFolderDocumentSorting.DocumentSizeAscending,
					  SalesFolderDocumentSorting.DocumentSizeDescending,
					  SalesFolderDocumentSorting.DocumentLastChangeDescending,
					  SalesFolderDocumentSorting.DocumentValidTillChangeAscending
					};
		}

		/// <summary>
		/// Clears only the two per-activity keys; the global display type stays.
		/// </summary>
		internal void RemoveSavedDataOnCurrentActivity()
		{
			var filterTypeKey = GetKeyWithCurrentActivityId(SalesFolderListLabelFilterType);
			var filterKey = GetKeyWithCurrentActivityId(SalesFolderListFilter);
			ApplicationSettings.DiscardSetting(filterTypeKey);
			ApplicationSettings.DiscardSetting(filterKey);
		}
    /// <summary>
    /// Created once per instance from the session's settings factory when the presenter is
    /// constructed.
    /// </summary>
    protected readonly Core.IApplicationSettings ApplicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
	}
}
