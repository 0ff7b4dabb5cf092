/*
 * Supplies full text search choices for a sales folder, one entry per document and one per label
 * node, and tracks the selected one. GetAvailableValuesAsync rebuilds the list only when the
 * search text differs from the last call, loading documents and then label nodes filtered by that
 * text through CustomTaskScheduler. InitFilter loads both collections unfiltered and preselects
 * the entry whose id matches, writing _value directly so no ValueChanged is raised. Both methods
 * reload the same two shared collections and replace _filterItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
	public class SalesFolderFullTextSearchFilter
	{
		private readonly SalesFolderDocumentCollection _documentCollection;
		private readonly SalesFolderLabelNodeCollection _labelNodeCollection;

		private List<SalesFolderFullTextSearchFilterItem> _filterItems;
		/// <summary>
		/// Starts null, so a first call with the default null text skips loading and returns the
		/// empty list set up in the constructor.
		/// </summary>
		private string _fullText;
		private SalesFolderFullTextSearchFilterItem _value;

		internal SalesFolderFullTextSearchFilter(SalesFolderDocumentCollection documentCollection, SalesFolderLabelNodeCollection labelNodeCollection)
		{
			_documentCollection = documentCollection;
			_labelNodeCollection = labelNodeCollection;
			_filterItems = new List<SalesFolderFullTextSearchFilterItem>();
		}

		public event EventHandler ValueChanged;

		public SalesFolderFullTextSearchFilterItem Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Compared by reference: null is accepted, and reassigning the same instance
				// raises no event.
				if (!ReferenceEquals(_value, value))
				{
					_value = value;
					RaiseValueChanged();
				}
			}
		}

		public async Task<IEnumerable<SalesFolderFullTextSearchFilterItem>> GetAvailableValuesAsync(string fullText = null)
		{
			// Results are cached per text: two calls with "abc" load once and return the same
			// list. InitFilter does not reset _fullText, so a later call with the last text
			// returns InitFilter's unfiltered list.
			if (_fullText != fullText)
			{
				_fullText = fullText;
				_filterItems = new List<SalesFolderFullTextSearchFilterItem>();

				var documentCollectionFilterBuilder = new SalesFolderDocumentCollectionFilterBuilder();
				documentCollectionFilterBuilder.FilterSalesFolderDocumentsUsingFulltext(fullText);

				await CustomTaskScheduler.Schedule(() =>
				{
					// The label node entries built below are given _documentCollection, which by
					// then holds the documents loaded with this text filter.
					_documentCollection.LoadItems(documentCollectionFilterBuilder);
					if (_documentCollection.Count > 0)
					{
						foreach (var item in _documentCollection)
						{
							_filterItems.Add(new SalesFolderFullTextSearchFilterDocumentItem(item));
						}
					}
				});

				var labelNodeCollectionFilterBuilder = new SalesFolderLabelNodeCollectionFilterBuilder();
				labelNodeCollectionFilterBuilder.FilterSalesFolderLabelNodesUsingFulltext(fullText);

				await CustomTaskScheduler.Schedule(() =>
				{
					_labelNodeCollection.LoadItems(labelNodeCollectionFilterBuilder);
					if (_labelNodeCollection.Count > 0)
					{
						var items = _labelNodeCollection.ToArray();
						foreach (var item in items)
						{
							// The current user is read through the delegate each time it is
							// invoked, not when the entry is built.
							_filterItems.Add(new SalesFolderFullTextSearchFilterLabelNodeItem(new SalesFolderLabelNode(item, _documentCollection, items, () => ApplicationSessionContext.Instance.CurrentUser.BlUser.SalesFolderDocuments)));
						}
					}
				});
			}

			return _filterItems;
		}

		internal async Task InitFilter(SalesFolderFullTextSearchFilterItemType filterItemType, int? id)
		{
			// The list is replaced before loading, so a list handed out earlier keeps its old
			// entries.
			_filterItems = new List<SalesFolderFullTextSearchFilterItem>();

			await CustomTaskScheduler.Schedule(() =>
			{
				_documentCollection.LoadItems();
				if (_documentCollection.Count > 0)
				{
					var items = _documentCollection;
					foreach (var item in items)
					{
						var filterItem = new SalesFolderFullTextSearchFilterDocumentItem(item);
						// A null id selects nothing; if several documents matched, the last one
						// would win because _value is overwritten.
						if (filterItemType == SalesFolderFullTextSearchFilterItemType.Document && id.HasValue && item.SalesFolderDocumentInternalId == id)
						{
							_value = filterItem;
						}
						_filterItems.Add(filterItem);
					}
				}
			});

			await CustomTaskScheduler.Schedule(() =>
			{
				_labelNodeCollection.LoadItems();
				if (_labelNodeCollection.Count > 0)
				{
					var items = _labelNodeCollection.ToArray();
					foreach (var item in items)
					{
						var filterItem = new SalesFolderFullTextSearchFilterLabelNodeItem(new SalesFolderLabelNode(item, _documentCollection, items, () => ApplicationSessionContext.Instance.CurrentUser.BlUser.SalesFolderDocuments));
						// Only one branch can select, since filterItemType names either documents
						// or label nodes.
						if (filterItemType == SalesFolderFullTextSearchFilterItemType.LabelNode && id.HasValue && item.SalesFolderLabelNodeInternalId == id)
						{
							_value = filterItem;
						}
						_filterItems.Add(filterItem);
					}
				}
			});
		}

		private void RaiseValueChanged()
		{
			var handler = ValueChanged;
			if (handler != null)
				ApplicationSessionContext.Instance.PostInUiContext(() =>
				{
					handler(this, EventArgs.Empty);
				});
		}
	}
}
