/*
 * A yes/no filter that, when switched on, adds FilterHighlightedProducts to the builder. The
 * callback receives only the builder, not the chosen value.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public class HistoricalMonitoringHighlightedProductFilter : HistoricalMonitoringProductLogicalFilter
	{
		internal HistoricalMonitoringHighlightedProductFilter()
			: base(HistoricalMonitoringProductFilterType.Highlighted, ExecuteSetFilter)
		{
		}

		internal override bool HasAvailableItems => AvailableValues.Any();

		private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter)
		{
			filter.FilterHighlightedProducts();
			return Task.FromResult(0);
		}
	}
}
