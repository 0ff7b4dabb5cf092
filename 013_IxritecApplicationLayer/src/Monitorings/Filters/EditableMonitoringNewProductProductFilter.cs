/*
 * A yes/no filter that, when applied, restricts monitoring products to new products. The apply
 * step is passed to the base logical filter as a static delegate.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringNewProductProductFilter : EditableMonitoringProductLogicalFilter
    {
        internal EditableMonitoringNewProductProductFilter() 
            : base(EditableMonitoringProductFilterType.NewProduct, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => AvailableValues.Any();

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter)
        {
            filter.FilterNewProducts();
            // Nothing asynchronous happens, so a completed task is returned.
            return Task.FromResult(0);
        }
    }
}
