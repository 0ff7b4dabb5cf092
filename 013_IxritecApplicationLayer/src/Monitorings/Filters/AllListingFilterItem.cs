/*
 * Represents the "all listed products" choice in a listing filter: it labels itself as all listed
 * products and, when applied, restricts the monitoring products to those that are listed.
 */
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class AllListingFilterItem : ListingFilterItem
    {
        private readonly ListingFilterItemLabelType _itemLabelType;
        public AllListingFilterItem()
        {
            _itemLabelType = ListingFilterItemLabelType.AllListedProducts;
        }

        public override ListingFilterItemLabelType ItemLabelType
        {
            get => _itemLabelType;
        }

        public override void SetFilter(MonitoringProductCollectionFilterBuilder filterBuilder)
        {
            // Applying this item adds only the "listed" condition, with no restriction to one
            // particular listing.
            filterBuilder.FilterListedMonitoringProducts();
        }
    }
}
