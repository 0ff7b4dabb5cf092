/*
 * Listing filter choice meaning no restriction: its SetFilter leaves the builder unchanged.
 */
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class NotSpecifiedListingFilterItem : ListingFilterItem
    {
        public override ListingFilterItemLabelType ItemLabelType => ListingFilterItemLabelType.NotSpecified;

        public override void SetFilter(MonitoringProductCollectionFilterBuilder filterBuilder) { }
    }
}
