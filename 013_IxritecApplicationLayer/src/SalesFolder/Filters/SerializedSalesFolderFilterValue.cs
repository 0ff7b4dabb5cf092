/*
 * Captures the sorting and the selected values of a set of sales-folder filters as a data
 * contract, and later puts them back. The constructor reads each filter by its Type and copies
 * only the value it has selected. SetFilterValueAsync hands this object to every filter's
 * SetValueAsync in sequence, so each filter picks out the member it owns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    [DataContract]
    internal class SerializedSalesFolderFilterValue
    {
        [DataMember(Name = "FULLTEXT")] internal string Fulltext { get; set; }
        [DataMember(Name = "SORT_BY")] internal SalesFolderDocumentSorting Sorting { get; set; }
        [DataMember(Name = "CATEGORY")] internal SalesFolderCategoryType? CategoryValue { get; set; }
        [DataMember(Name = "LABEL_NODE")] internal int? LabelNodeInternalId { get; set; }
        [DataMember(Name = "DOCUMENT")] internal int? DocumentInternalId { get; set; }
        [DataMember(Name = "FULLTEXT_LABEL_NODE")] internal int? FullTextLabelNodeInternalId { get; set; }

        /// <summary>
        /// Creates an empty value with every id and text null and Sorting at its default.
        /// </summary>
        internal SerializedSalesFolderFilterValue()
        {
        }

        internal SerializedSalesFolderFilterValue(SalesFolderDocumentSorting sorting, [NotNull] IEnumerable<SalesFolderFilterBase> filters)
        {
            Sorting = sorting;

            foreach (var filter in filters)
            {
                // Filter types with no case here add nothing, so their state is not saved.
                switch (filter.Type)
                {
                    case SalesFolderFilterItemType.Category:
                    {
                        var salesFolderCategoryFilter = filter as SalesFolderCategoryFilter;
                        CategoryValue = salesFolderCategoryFilter?.Value.CategoryType;
                        break;
                    }
                    case SalesFolderFilterItemType.LabelNode:
                    {
                        var salesFolderLabelFilter = filter as SalesFolderLabelFilter;
                        // A label filter with no selection stores null, so restoring the value
                        // clears that filter's selection.
                        LabelNodeInternalId = salesFolderLabelFilter?.Value?.LabelNode.InternalId;
                        break;
                    }
                    case SalesFolderFilterItemType.FullTextSearch:
                    {
                        // Only an active full-text filter is stored. Just one of Fulltext,
                        // DocumentInternalId or FullTextLabelNodeInternalId is set, chosen by the
                        // kind of its value. An unknown kind throws ArgumentOutOfRangeException.
                        if (filter is OcbSalesFolderFullTextSearchFilter ocbSalesFolderFullTextSearchFilter && ocbSalesFolderFullTextSearchFilter.IsActive)
                        {
                            switch (ocbSalesFolderFullTextSearchFilter.Value.Type)
                            {
                                case OcbSalesFolderFullTextSearchFilterItemType.Text:
                                    Fulltext = ocbSalesFolderFullTextSearchFilter.Value.FullText;
                                    break;
                                case OcbSalesFolderFullTextSearchFilterItemType.Document:
                                    DocumentInternalId = ocbSalesFolderFullTextSearchFilter.Value.DocumentInternalId;
                                    break;
                                case OcbSalesFolderFullTextSearchFilterItemType.Label:
                                    FullTextLabelNodeInternalId = ocbSalesFolderFullTextSearchFilter.Value.LabelNodeInternalId;
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Awaits each filter in turn, so filters are restored one after another in the order of
        /// the sequence, not in parallel.
        /// </summary>
        internal async Task SetFilterValueAsync([NotNull] IEnumerable<SalesFolderFilterBase> filters)
        {
            foreach (var filter in filters)
            {
                await filter.SetValueAsync(this);
            }
        }
    }
}
