/*
 * Holds one selected category and narrows an in-memory list of sales folder documents to it.
 * SetValueAsync restores the selection from a serialized value, and SetFilterAsync adds nothing to
 * the collection filter builder, so all category narrowing in this class happens in
 * FilterByCategoryAsync. The download-related categories go through FilterByStatusAsync, which
 * keeps only file documents whose awaited status is in a given set. The other categories are
 * simple predicates on document properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public class SalesFolderCategoryFilter : SalesFolderFilterBase
    {
        /// <summary>
        /// A null Value means no category is chosen, so the filter counts as inactive.
        /// </summary>
        public override bool IsActive => Value != null;

        public SalesFolderFilterCategoryItem Value { get; set; }

        /// <summary>
        /// Each read builds seven new items, one per category. Neither this item class nor its base
        /// overrides Equals, so match entries by CategoryType rather than by reference.
        /// </summary>
        public IEnumerable<SalesFolderFilterCategoryItem> AvailableValues => new List<SalesFolderFilterCategoryItem>
        {
            new SalesFolderFilterCategoryItem(SalesFolderCategoryType.SalesDocuments),
            new SalesFolderFilterCategoryItem(SalesFolderCategoryType.TrainingMaterials),
            new SalesFolderFilterCategoryItem(SalesFolderCategoryType.AvailableForDownload),
            new SalesFolderFilterCategoryItem(SalesFolderCategoryType.Downloaded),
            new SalesFolderFilterCategoryItem(SalesFolderCategoryType.New),
            new SalesFolderFilterCategoryItem(SalesFolderCategoryType.Recent),
            new SalesFolderFilterCategoryItem(SalesFolderCategoryType.Favorites),
        };

        public override SalesFolderFilterItemType Type => SalesFolderFilterItemType.Category;

        internal override Task SetValueAsync(SerializedSalesFolderFilterValue value)
        {
            // Comparison is on the nullable category. The existing item is kept when the category
            // is unchanged, and both-null is a no-op. For example, Value Recent with serialized
            // Recent keeps the same instance, while a serialized null clears Value.
            if (Value?.CategoryType != value.CategoryValue)
            {
                Value = value.CategoryValue != null
                    ? new SalesFolderFilterCategoryItem(value.CategoryValue.Value)
                    : null;
            }
            return Task.CompletedTask;
        }

        internal override Task<bool> SetFilterAsync(SalesFolderDocumentCollectionFilterBuilder filterBuilder)
        {
            // Returns false and leaves the builder untouched.
            return Task.FromResult(false);
        }

        internal async Task<List<SalesFolderDocument>> FilterByCategoryAsync(List<SalesFolderDocument> filteredDocuments)
        {
            // When Value is null the list comes back unchanged. Each category listed in
            // AvailableValues has exactly one branch below.
            if (Value?.CategoryType == SalesFolderCategoryType.AvailableForDownload)
            {
                filteredDocuments = await FilterByStatusAsync(filteredDocuments, new List<SalesFolderDocumentStatus> {SalesFolderDocumentStatus.NotExists});
            }
            else if (Value?.CategoryType == SalesFolderCategoryType.Downloaded)
            {
                // Downloaded accepts either the Fresh or the Old status.
                filteredDocuments = await FilterByStatusAsync(filteredDocuments, new List<SalesFolderDocumentStatus> { SalesFolderDocumentStatus.Fresh, SalesFolderDocumentStatus.Old });
            }
            else if (Value?.CategoryType == SalesFolderCategoryType.New)
            {
                // New means any highlighting status other than None.
                filteredDocuments = filteredDocuments.Where(x => x.GetHighlightingStatus() != SalesFolderDocumentHighlightingStatus.None).ToList();
            }
            else if (Value?.CategoryType == SalesFolderCategoryType.Recent)
            {
                // Recent keeps documents that have a RecentDate, whatever its value.
                filteredDocuments = filteredDocuments.Where(x => x.RecentDate != null).ToList();
            }
            else if (Value?.CategoryType == SalesFolderCategoryType.Favorites)
            {
                filteredDocuments = filteredDocuments.Where(x => x.IsFavourite).ToList();
            }
            else if (Value?.CategoryType == SalesFolderCategoryType.SalesDocuments)
            {
                filteredDocuments = filteredDocuments.Where(x => x.Type.Equals(SalesFolderDocumentType.SalesFolderDocument)).ToList();
            }
            else if (Value?.CategoryType == SalesFolderCategoryType.TrainingMaterials)
            {
                filteredDocuments = filteredDocuments.Where(x => x.Type.Equals(SalesFolderDocumentType.TrainingDocument)).ToList();
            }

            return filteredDocuments;
        }

        private async Task<List<SalesFolderDocument>> FilterByStatusAsync(List<SalesFolderDocument> allDocuments, List<SalesFolderDocumentStatus> statuses)
        {
            var filteredDocuments = new List<SalesFolderDocument>();
            // Non-file documents are dropped before the status check. Every document with data
            // type File must be a SalesFolderFileDocument, or Cast throws InvalidCastException.
            foreach (var document in allDocuments.Where(x => x.DataType == SalesFolderDocumentDataType.File).Cast<SalesFolderFileDocument>())
            {
                // Statuses are awaited one document at a time, so the time taken grows with the
                // number of file documents.
                if (statuses.Contains(await document.GetStatusAsync(false)))
                {
                    filteredDocuments.Add(document);
                }
            }

            return filteredDocuments;
        }
    }
}
