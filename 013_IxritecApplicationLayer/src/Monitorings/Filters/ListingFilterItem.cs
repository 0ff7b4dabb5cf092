/*
 * Defines the base for listing filter choices: each one reports a label kind and applies itself to
 * a product filter builder.
 */
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public abstract class ListingFilterItem
    {
        public abstract ListingFilterItemLabelType ItemLabelType { get; }


        public abstract void SetFilter(MonitoringProductCollectionFilterBuilder filterBuilder);
    }
}
