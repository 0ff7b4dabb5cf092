/*
 * Power product list choice bound to one minimum must list: it exposes that list's name and
 * applies both minimum-must-list filters.
 */
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class OnePowerProductListFilterItem : PowerProductListFilterItem
    {
        private readonly MinimumMustList _minimumMustList;


        public OnePowerProductListFilterItem(MinimumMustList minimumMustList)
        {
            _minimumMustList = minimumMustList;
        }

        public override PowerProductListFilterItemLabelType ItemLabelType => PowerProductListFilterItemLabelType.PowerProductListName;


        public string PowerProductListName => _minimumMustList.Name;


        public override void SetFilter(MonitoringProductCollectionFilterBuilder filterBuilder)
        {
            // Calls the parameterless overload first and then the overload for this specific list.
            filterBuilder.FilterProductsOnMinimumMustList();
            filterBuilder.FilterProductsOnMinimumMustList(_minimumMustList);
        }
    }
}
