/*
 * Represents the "all power products" choice of a power product filter, restricting monitoring
 * products to those on any minimum must list. Its label depends on whether the customer has more
 * than one such list.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class AllPowerProductsFilterItem : PowerProductListFilterItem
    {
        private readonly PowerProductListFilterItemLabelType _itemLabelType;

        public AllPowerProductsFilterItem(bool hasMultiplePowerProductList)
        {
            // The label is fixed at construction. With two or more lists it reads as "all power
            // products"; with zero or one list it reads as "power products only", because no
            // per-list entries are offered then.
            _itemLabelType = hasMultiplePowerProductList ? PowerProductListFilterItemLabelType.AllPowerProducts : PowerProductListFilterItemLabelType.PowerProductsOnly;
        }

        public override PowerProductListFilterItemLabelType ItemLabelType
        {
            get => _itemLabelType;
        }

        public override void SetFilter(MonitoringProductCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.FilterProductsOnMinimumMustList();
        }
    }
}
