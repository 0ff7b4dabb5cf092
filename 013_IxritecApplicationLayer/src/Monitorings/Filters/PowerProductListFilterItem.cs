/*
 * Defines the base for power product list choices: each one reports a label kind and applies
 * itself to a product filter builder.
 */
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public abstract class PowerProductListFilterItem
    {
        public abstract PowerProductListFilterItemLabelType ItemLabelType { get; }


        public abstract void SetFilter(MonitoringProductCollectionFilterBuilder filterBuilder);
    }
}
