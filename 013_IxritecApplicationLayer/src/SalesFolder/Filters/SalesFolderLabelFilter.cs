/*
 * Filters sales-folder documents by one selected label node. InitFilterAsync builds the list of
 * selectable label items once. SetValueAsync picks the item matching a restored serialized value.
 * SetFilterAsync passes the chosen node's business-layer label to a filter builder. The filter
 * counts as active only while Value is set, so the list must be initialised before a value can be
 * matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    /// <summary>
    /// Filtr podle stitku.
    /// </summary>
    public class SalesFolderLabelFilter:SalesFolderFilterBase
    {
        /// <summary>
        /// Objekt kolekce s daty v prirucce.
        /// </summary>
        [NotNull] private readonly SalesFolderDocumentCollection _documentCollection;
        /// <summary>
        /// Objekt kolekce stitku v prirucce.
        /// </summary>
        [NotNull] private readonly SalesFolderLabelNodeCollection _labelNodeCollection;

        /// <inheritdoc />
        public override bool IsActive => Value != null;

        /// <summary>
        /// Hodnota filtru.
        /// </summary>
        [CanBeNull]
        public SalesFolderFilterLabelNodeItem Value { get; set; }

        /// <summary>
        /// Dostupe hodnoty filtru.
        /// </summary>
        [CanBeNull]
        [ItemNotNull]
        public IEnumerable<SalesFolderFilterLabelNodeItem> AvailableValues { get; private set; }

        /// <inheritdoc />
        public override SalesFolderFilterItemType Type => SalesFolderFilterItemType.LabelNode;

        internal SalesFolderLabelFilter([NotNull] SalesFolderDocumentCollection documentCollection, [NotNull] SalesFolderLabelNodeCollection labelNodeCollection)
        {
            _documentCollection = documentCollection;
            _labelNodeCollection = labelNodeCollection;
        }

        /// <summary>
        /// Inicializuje filtr.
        /// </summary>
        /// <param name="user"></param>
        [NotNull]
        internal async Task InitFilterAsync(User user)
        {
            // Loading runs only on the first call; later calls keep the existing list, so labels
            // added afterwards do not show up in this filter instance.
            if (AvailableValues == null)
            {
                var result = new List<SalesFolderFilterLabelNodeItem>();

                // Loading and wrapping run through CustomTaskScheduler into a local list.
                // AvailableValues is assigned only after the scheduled work completes, so callers
                // never see a partly filled list.
                await CustomTaskScheduler.Schedule(() =>
                {
                    _labelNodeCollection.LoadItems();

                    foreach (var item in _labelNodeCollection)
                    {
                         //nacteni se provede ihned
                        var labelNode = new SalesFolderLabelNode(item, _documentCollection, _labelNodeCollection, () => user.BlUser.SalesFolderDocuments);

                        result.Add(new SalesFolderFilterLabelNodeItem(labelNode));
                    }
                });

                AvailableValues = result;
            }
        }

        /// <inheritdoc />
        [NotNull]
        internal override Task SetValueAsync([NotNull] SerializedSalesFolderFilterValue value)
        {
            // The lookup runs only when the stored id differs from the current selection. An id
            // that matches no available item, including null, sets Value to null, which makes the
            // filter inactive.
            if (Value?.LabelNode.InternalId != value.LabelNodeInternalId)
            {
                Value = AvailableValues.FirstOrDefault(x => x.LabelNode.InternalId == value.LabelNodeInternalId);
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        [ItemNotNull]
        internal override Task<bool> SetFilterAsync(SalesFolderDocumentCollectionFilterBuilder filterBuilder)
        {
            var result = false;

            // Returns true only when a label was handed to the builder, so the caller can tell
            // whether this filter narrowed the result.
            if (filterBuilder != null && IsActive)
            {
                result = true;

                filterBuilder.FilterSalesFolderDocumentsWithLabelNode(Value.LabelNode.BlLabelNode);
            }

            return Task.FromResult(result);
        }
    }
}
