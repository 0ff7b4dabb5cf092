/*
 * Implements a sales-folder full-text search filter that holds one selection in Value: free text,
 * a document id or a label node id. GetAvailableValuesAsync lists matching documents and label
 * nodes as candidates. SetValueAsync restores a selection from its serialized form and drops it if
 * the referenced item no longer exists. SetFilterAsync turns the selection into a condition on a
 * document filter builder. Every load runs through CustomTaskScheduler.Schedule on the two
 * collections passed to the constructor, and each call reloads them, so all methods share and
 * refill the same collection objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
	public class OcbSalesFolderFullTextSearchFilter : SalesFolderFilterBase
	{
		private readonly SalesFolderDocumentCollection _documentCollection;
		private readonly SalesFolderLabelNodeCollection _labelNodeCollection;
		/// <summary>
		/// Passed to the label node wrappers built in GetFilterLabelNodeAsync.
		/// </summary>
		private readonly Func<SalesFolderDocumentCollection> _getDocumentCollectionFunc;

		/// <summary>
		/// A null Value means no selection; SetValueAsync sets it to null when the stored item can
		/// no longer be found.
		/// </summary>
		public override bool IsActive => this.Value != null;

		public OcbSalesFolderFullTextSearchFilterItem Value
		{
			get;
			set;
		}

		public override SalesFolderFilterItemType Type => SalesFolderFilterItemType.FullTextSearch;

		internal OcbSalesFolderFullTextSearchFilter(SalesFolderDocumentCollection documentCollection, SalesFolderLabelNodeCollection labelNodeCollection, Func<SalesFolderDocumentCollection> getDocumentCollectionFunc)
		{
			_documentCollection = documentCollection;
			_labelNodeCollection = labelNodeCollection;
			_getDocumentCollectionFunc = getDocumentCollectionFunc;
		}

		/// <summary>
		/// Candidates come back in a fixed order: all loaded documents first, then all loaded label
		/// nodes. A null or empty fullText adds no text condition to either builder.
		/// </summary>
		public async Task<IEnumerable<SalesFolderFullTextSearchFilterItem>> GetAvailableValuesAsync(string fullText = null)
		{
			var result = new List<SalesFolderFullTextSearchFilterItem>();

			SalesFolderDocumentCollectionFilterBuilder documentCollectionFilterBuilder = new SalesFolderDocumentCollectionFilterBuilder();
			if (!string.IsNullOrEmpty(fullText))
			{
				documentCollectionFilterBuilder.FilterSalesFolderDocumentsUsingFulltext(fullText);
			}

			// The two scheduled steps are awaited one after the other, so the shared result list
			// is never filled by both at once.
			await CustomTaskScheduler.Schedule(() =>
			{
				_documentCollection.LoadItems(documentCollectionFilterBuilder);
				if (_documentCollection.Count > 0)
				{
					foreach (var doc in _documentCollection)
					{
						result.Add(new SalesFolderFullTextSearchFilterDocumentItem(doc));
					}
				}
			});

			SalesFolderLabelNodeCollectionFilterBuilder labelNodeCollectionFilterBuilder = new SalesFolderLabelNodeCollectionFilterBuilder();
			if (!string.IsNullOrEmpty(fullText))
			{
				labelNodeCollectionFilterBuilder.FilterSalesFolderLabelNodesUsingFulltext(fullText);
			}

			await CustomTaskScheduler.Schedule(() =>
			{
				_labelNodeCollection.LoadItems(labelNodeCollectionFilterBuilder);
				if (_labelNodeCollection.Count > 0)
				{

					// A single snapshot of all nodes is taken and passed to every wrapper as the
					// full node set, so each wrapper sees the same list.
					Ixritec.BusinessLayer.SalesFolder.SalesFolderLabelNode[] allLabelNodes = _labelNodeCollection.ToArray();
					foreach (var labelNode in allLabelNodes)
					{
						result.Add(new SalesFolderFullTextSearchFilterLabelNodeItem(new SalesFolderLabelNode(labelNode, _documentCollection, allLabelNodes, () => ApplicationSessionContext.Instance.CurrentUser.BlUser.SalesFolderDocuments)));
					}
				}
			});

			return result;
		}

		/// <summary>
		/// Returns null when Value is null or no label node in the collection has the stored id.
		/// </summary>
		public async Task<SalesFolderFullTextSearchFilterLabelNodeItem> GetFilterLabelNodeAsync()
		{
			SalesFolderFullTextSearchFilterLabelNodeItem labelNode = null;
			if (this.Value?.LabelNodeInternalId != null)
			{
				var labelNodeFromCollection = await this.GetLabelNodeAsync(this.Value.LabelNodeInternalId);
				if (labelNodeFromCollection != null)
				{
					/* FullText Search filter stand alone item for Label Node selected.*/
					labelNode = new SalesFolderFullTextSearchFilterLabelNodeItem(new SalesFolderLabelNode(labelNodeFromCollection, _documentCollection, _labelNodeCollection, _getDocumentCollectionFunc));
				}
			}

			return labelNode;
		}

		public async Task<SalesFolderFullTextSearchFilterDocumentItem> GetFilterDocumentAsync()
		{
			SalesFolderFullTextSearchFilterDocumentItem document = null;
			if (this.Value?.DocumentInternalId != null)
			{
				var documentFromCollection = await this.GetSalesFolderDocumentAsync(this.Value.DocumentInternalId);
				if (documentFromCollection != null)
				{
					/* FullText Search filter stand alone item for Document selected.*/
					document = new SalesFolderFullTextSearchFilterDocumentItem(documentFromCollection);
				}
			}

			return document;
		}

		internal override async Task SetValueAsync(SerializedSalesFolderFilterValue value)
		{
			// Precedence is text, then document id, then label id. A serialized value with
			// Fulltext "abc" and DocumentInternalId 5 becomes a text filter, and the id is
			// ignored.
			if (!string.IsNullOrEmpty(value.Fulltext))
			{
				this.Value = OcbSalesFolderFullTextSearchFilterItem.CreateTextSearchFilter(value.Fulltext);
			}
			else if (value.DocumentInternalId.HasValue)
			{
				var document = await GetSalesFolderDocumentAsync(value.DocumentInternalId.Value);
				// The document is looked up first, so a stored id for a document that has since
				// gone leaves the filter inactive rather than filtering on a missing item.
				this.Value = document != null ? OcbSalesFolderFullTextSearchFilterItem.CreateDocumentFilter(value.DocumentInternalId.Value) : null;
			}
			else if (value.FullTextLabelNodeInternalId.HasValue)
			{
				var node = await GetLabelNodeAsync(value.FullTextLabelNodeInternalId.Value);
				this.Value = node != null ? OcbSalesFolderFullTextSearchFilterItem.CreateLabelFilter(value.FullTextLabelNodeInternalId.Value) : null;
			}
			else
			{
				this.Value = null;
			}
		}

		internal override async Task<bool> SetFilterAsync(SalesFolderDocumentCollectionFilterBuilder filterBuilder)
		{
			var result = false;
			// Returns false and leaves the builder untouched when the builder is null or there is
			// no selection.
			if (filterBuilder != null && this.IsActive)
			{
				result = true;

				switch (Value.Type)
				{
					case OcbSalesFolderFullTextSearchFilterItemType.Text:
						filterBuilder.FilterSalesFolderDocumentsUsingFulltext(Value.FullText);
						break;
					case OcbSalesFolderFullTextSearchFilterItemType.Document:
						filterBuilder.FilterSalesFolderDocumentsById(Value.DocumentInternalId);
						break;
					case OcbSalesFolderFullTextSearchFilterItemType.Label:
						// Label filters store only the id, so the node object is fetched again
						// from the reloaded collection before it is handed to the builder.
						var labelNode = await GetLabelNodeAsync(Value.LabelNodeInternalId);
						filterBuilder.FilterSalesFolderDocumentsWithLabelNode(labelNode);
						break;
					default:
						// Reached only for a Type other than the three kinds the factory methods
						// create.
						throw new ArgumentOutOfRangeException();
				}
			}

			return result;
		}

		private async Task<Ixritec.BusinessLayer.SalesFolder.SalesFolderLabelNode> GetLabelNodeAsync(int labelId)
		{
			Ixritec.BusinessLayer.SalesFolder.SalesFolderLabelNode labelNode = null;
			await CustomTaskScheduler.Schedule(() =>
			{
				// LoadItems is called here without a builder, unlike in GetAvailableValuesAsync,
				// so the id is searched in a load that carries no text condition.
				_labelNodeCollection.LoadItems();
				labelNode = _labelNodeCollection.GetLabelNodeByInternalId(labelId);
			});
			return labelNode;
		}

		private async Task<Ixritec.BusinessLayer.SalesFolder.SalesFolderDocument> GetSalesFolderDocumentAsync(int documentId)
		{
			Ixritec.BusinessLayer.SalesFolder.SalesFolderDocument document = null;
			await CustomTaskScheduler.Schedule(() =>
			{
				_documentCollection.LoadItems();
				document = _documentCollection.GetSalesFolderDocument(documentId);
			});
			return document;
		}
	}
}
