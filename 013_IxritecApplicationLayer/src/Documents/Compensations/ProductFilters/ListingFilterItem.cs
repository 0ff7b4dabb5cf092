/*
 * Base for listing choices: each item reports its label kind and writes its own conditions into a
 * product builder.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public abstract class ListingFilterItem
    {
        public abstract ListingFilterItemLabelType ItemLabelType { get; }

        public abstract void SetFilter(ProductCollectionFilterBuilder filterBuilder);
    }
}
