/*
 * A yes/no filter that, when applied, restricts monitoring products to highlighted ones. The base
 * logical filter receives the apply step as a static delegate.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringHighlightedProductFilter : EditableMonitoringProductLogicalFilter
    {
        internal EditableMonitoringHighlightedProductFilter() 
            : base(EditableMonitoringProductFilterType.Highlighted, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => AvailableValues.Any();

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter)
        {
            filter.FilterHighlightedProducts();
            // The call is synchronous, so a completed task is returned.
            return Task.FromResult(0);
        }
    }
}
