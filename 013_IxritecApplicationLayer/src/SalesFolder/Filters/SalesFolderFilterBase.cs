/*
 * Base for sales folder filters: each reports whether it is active and its item type, restores its
 * value from a serialized form and works with a document-collection filter builder.
 */
using System.Threading.Tasks;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public abstract class SalesFolderFilterBase
    {
        public abstract bool IsActive { get; }

        public abstract SalesFolderFilterItemType Type { get; }

        internal abstract Task SetValueAsync(SerializedSalesFolderFilterValue value);

        internal abstract Task<bool> SetFilterAsync(SalesFolderDocumentCollectionFilterBuilder filterBuilder);
    }
}
