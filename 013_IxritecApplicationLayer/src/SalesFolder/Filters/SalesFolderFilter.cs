/*
 * Builds the choices for a sales folder document list filter: eight fixed category entries, then
 * one entry per label node loaded from the label node collection. InitFilter fills the list once
 * and picks the starting Value from a filter type and an id, falling back to the All Files
 * category for some filter types when nothing matched. Every assignment to Value posts
 * ValueChanged to the UI context. GetAvailableValues returns null until InitFilter has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
	public class SalesFolderFilter
	{
		private readonly SalesFolderDocumentCollection _documentCollection;
		private readonly SalesFolderLabelNodeCollection _labelNodeCollection;

		/// <summary>
		/// Stays null until InitFilter runs; the null check there makes later InitFilter calls do
		/// nothing.
		/// </summary>
		private List<SalesFolderFilterItem> _items;
		private SalesFolderFilterItem _value;

		internal SalesFolderFilter(SalesFolderDocumentCollection documentCollection, SalesFolderLabelNodeCollection labelNodeCollection)
		{
			_documentCollection = documentCollection;
			_labelNodeCollection = labelNodeCollection;
		}

		public event EventHandler ValueChanged;

		public SalesFolderFilterItem Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Null is rejected, but there is no equality check, so assigning the current item
				// again still raises ValueChanged.
				if (value == null)
				{
					throw new NullReferenceException("Value");
				}
				_value = value;
				RaiseValueChanged();
			}
		}

		/// <summary>
		/// Hands out the same list instance that InitFilter fills.
		/// </summary>
		public IEnumerable<SalesFolderFilterItem> GetAvailableValues()
		{
			return _items;
		}

		internal async Task InitFilter(SalesFolderDocumentListFilterType filterItemType, int id, User user)
		{
			if (_items == null)
			{
				_items = new List<SalesFolderFilterItem>();
				_items.Add(new SalesFolderFilterCategoryItem(SalesFolderCategoryType.AllFiles));
				_items.Add(new SalesFolderFilterCategoryItem(SalesFolderCategoryType.SalesDocuments));
				_items.Add(new SalesFolderFilterCategoryItem(SalesFolderCategoryType.TrainingMaterials));
				_items.Add(new SalesFolderFilterCategoryItem(SalesFolderCategoryType.AvailableForDownload));
				_items.Add(new SalesFolderFilterCategoryItem(SalesFolderCategoryType.Downloaded));
				_items.Add(new SalesFolderFilterCategoryItem(SalesFolderCategoryType.New));
				_items.Add(new SalesFolderFilterCategoryItem(SalesFolderCategoryType.Recent));
				_items.Add(new SalesFolderFilterCategoryItem(SalesFolderCategoryType.Favorites));

				if (filterItemType == SalesFolderDocumentListFilterType.Category)
				{
					// At this point the list holds only category entries, so the cast holds for
					// every element; the id is read as a category enum value, and if no entry
					// matches, Value is left unset.
					var categoryItem = _items.FirstOrDefault(x => ((SalesFolderFilterCategoryItem)x).CategoryType == (SalesFolderCategoryType)id);
					if (categoryItem != null)
					{
						Value = categoryItem;
					}
				}

				SalesFolderFilterLabelNodeItem foundSearchTextLabelNode = null;
				Ixritec.BusinessLayer.SalesFolder.SalesFolderDocument foundSearchTextDocumentNode = null;

				// The locals above are captured by this work item and read again after the await
				// to choose the fallback.
				await CustomTaskScheduler.Schedule(() =>
				{
					_labelNodeCollection.LoadItems();
					if (_labelNodeCollection.Count > 0)
					{
						var items = _labelNodeCollection.ToArray();
						foreach (var item in items)
						{
							// Each label node entry gets the full array of loaded nodes and a
							// delegate that reads the user's documents only when it is called.
							var filterItem = new SalesFolderFilterLabelNodeItem(new SalesFolderLabelNode(item, _documentCollection, items, () => user.BlUser.SalesFolderDocuments));
							if (filterItemType == SalesFolderDocumentListFilterType.LabelNode && item.SalesFolderLabelNodeInternalId == id)
							{
								Value = filterItem;
							}
							if (filterItemType == SalesFolderDocumentListFilterType.SearchTextLabelNode && item.SalesFolderLabelNodeInternalId == id)
							{
								foundSearchTextLabelNode = filterItem;
							}
							// Label node entries are appended after the eight categories, so the
							// category entries keep their leading order.
							_items.Add(filterItem);
						}
					}
					if (filterItemType == SalesFolderDocumentListFilterType.SearchTextDocument)
					{
						_documentCollection.LoadItems();
						// The document found here is only used to decide the fallback below; it is
						// not stored.
						foundSearchTextDocumentNode = _documentCollection.GetSalesFolderDocument(id);
					}
				});

				if (filterItemType == SalesFolderDocumentListFilterType.LabelNode && Value == null)
				{
					// All Files is the first entry, so FirstOrDefault stops there before any label
					// node entry reaches the cast.
					Value = _items.FirstOrDefault(x => ((SalesFolderFilterCategoryItem)x).CategoryType == SalesFolderCategoryType.AllFiles);
				}

				// For this filter type Value is never set in the loop; a matching label node only
				// suppresses the fallback, leaving Value as it was.
				if (filterItemType == SalesFolderDocumentListFilterType.SearchTextLabelNode && Value == null && foundSearchTextLabelNode == null)
				{
					Value = _items.FirstOrDefault(x => ((SalesFolderFilterCategoryItem)x).CategoryType == SalesFolderCategoryType.AllFiles);
				}

				if (filterItemType == SalesFolderDocumentListFilterType.SearchTextDocument && Value == null && foundSearchTextDocumentNode == null)
				{
					Value = _items.FirstOrDefault(x => ((SalesFolderFilterCategoryItem)x).CategoryType == SalesFolderCategoryType.AllFiles);
				}
			}
		}

		private void RaiseValueChanged()
		{
			// The handler is copied before the null check so it cannot become null in between; the
			// call itself runs later on the UI context.
			var handler = ValueChanged;
			if (handler != null)
				ApplicationSessionContext.Instance.PostInUiContext(() =>
				{
					handler(this, EventArgs.Empty);
				});
		}
	}
}
