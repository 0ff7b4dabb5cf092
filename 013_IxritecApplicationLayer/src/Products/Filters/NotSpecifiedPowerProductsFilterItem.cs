/*
 * The not-specified power-product-list choice. PowerProductsFilter treats its label as inactive,
 * so this empty SetFilter is never reached through that filter.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
    public class NotSpecifiedPowerProductsFilterItem : PowerProductListFilterItem {
        #region properties
        public override PowerProductListFilterItemLabelType ItemLabelType => PowerProductListFilterItemLabelType.NotSpecified;
        #endregion
        #region methods
        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder) {
        }
        #endregion
    }
}
