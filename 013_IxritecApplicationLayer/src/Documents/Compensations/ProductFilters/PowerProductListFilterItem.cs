/*
 * Base for power product list choices: each item gives its label kind and applies its own
 * conditions to a product builder.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public abstract class PowerProductListFilterItem
    {
        public abstract PowerProductListFilterItemLabelType ItemLabelType { get; }

        public abstract void SetFilter(ProductCollectionFilterBuilder filterBuilder);
    }
}
