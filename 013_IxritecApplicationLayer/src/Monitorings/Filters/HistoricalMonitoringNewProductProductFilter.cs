/*
 * A yes/no filter that, when switched on, adds FilterNewProducts to the builder. The callback
 * receives only the builder, not the chosen value.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public class HistoricalMonitoringNewProductProductFilter : HistoricalMonitoringProductLogicalFilter
    {
		internal HistoricalMonitoringNewProductProductFilter() 
			: base(HistoricalMonitoringProductFilterType.NewProduct, ExecuteSetFilter)
		{
        }

		internal override bool HasAvailableItems => AvailableValues.Any();

		private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter)
		{
			filter.FilterNewProducts();
			return Task.FromResult(0);
		}
    }
}
