/*
 * Listing filter choice that applies the builder's not-listed-products filter and reports the
 * not-listed label kind.
 */
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class NotListingFilterItem : ListingFilterItem
    {
        public override ListingFilterItemLabelType ItemLabelType => ListingFilterItemLabelType.NotListedProducts;


        public override void SetFilter(MonitoringProductCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.FilterOnlyNotListedMonitoringProducts();
        }
    }
}
