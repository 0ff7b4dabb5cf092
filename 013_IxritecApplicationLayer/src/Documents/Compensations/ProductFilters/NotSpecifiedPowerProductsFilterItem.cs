/*
 * Power product list choice standing for no selection. Its SetFilter adds nothing, and the power
 * products filter treats its NotSpecified label as inactive anyway.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class NotSpecifiedPowerProductsFilterItem : PowerProductListFilterItem
    {
        public override PowerProductListFilterItemLabelType ItemLabelType
        {
            get { return PowerProductListFilterItemLabelType.NotSpecified; }
        }

        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder)
        {
        }
    }
}
