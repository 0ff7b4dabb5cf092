/*
 * Abstract power-product-list choice: each item reports its label kind and writes its own
 * restriction into a product filter builder.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
    public abstract class PowerProductListFilterItem {
        #region methods
        public abstract PowerProductListFilterItemLabelType ItemLabelType { get; }
        public abstract void SetFilter(ProductCollectionFilterBuilder filterBuilder);
        #endregion
    }
}
