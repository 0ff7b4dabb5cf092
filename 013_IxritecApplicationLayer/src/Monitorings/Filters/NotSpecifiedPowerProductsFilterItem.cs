/*
 * Power product list choice meaning no restriction: its SetFilter leaves the builder unchanged,
 * and it reports the NotSpecified label kind.
 */
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class NotSpecifiedPowerProductsFilterItem : PowerProductListFilterItem
    {

        public override PowerProductListFilterItemLabelType ItemLabelType => PowerProductListFilterItemLabelType.NotSpecified;


        public override void SetFilter(MonitoringProductCollectionFilterBuilder filterBuilder) { }
    }
}
