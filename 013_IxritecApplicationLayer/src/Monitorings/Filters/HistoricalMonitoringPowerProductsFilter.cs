/*
 * A single-select filter over the customer's minimum-must lists for one sales team, loaded once at
 * construction. Each entry applies itself to the builder through its own SetFilter, so what All or
 * a single list does depends on the PowerProductListFilterItem subclasses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public class HistoricalMonitoringPowerProductsFilter : HistoricalMonitoringProductOneFromManyFilter<PowerProductListFilterItem>
	{
		internal HistoricalMonitoringPowerProductsFilter(Customer customer, SalesTeam salesTeam) 
			: base(HistoricalMonitoringProductFilterType.PowerProducts, GetAvailableValues(customer, salesTeam), GetIsActive, ExecuteSetFilter)
		{
		}

		internal override bool HasAvailableItems => AvailableValues.Any();

		private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filterBuilder, PowerProductListFilterItem powerProductListFilterItem)
		{
			powerProductListFilterItem.SetFilter(filterBuilder);
			return Task.FromResult(0);
		}

		private static IEnumerable<PowerProductListFilterItem> GetAvailableValues(Customer customer, SalesTeam salesTeam)
		{
			var minimumMustListCollection = customer.GetMinimumMustLists(new[] { salesTeam });
			minimumMustListCollection.LoadItems();

			// Individual lists are offered only when there are at least two. For example, with one
			// list the choices are just All and NotSpecified.
			var hasValidMinimumMustList = minimumMustListCollection.Count() >= 2;

			var values = new List<PowerProductListFilterItem>();
			// The All entry receives the same at-least-two flag that decides whether individual
			// lists are offered.
			values.Add(new AllPowerProductsFilterItem(hasValidMinimumMustList));
			if(hasValidMinimumMustList)
			{
				values.AddRange(minimumMustListCollection.Select(powerProductList => new OnePowerProductListFilterItem(powerProductList)));
			}
			values.Add(new NotSpecifiedPowerProductsFilterItem());
			
			return values;
		}

		/// <summary>
		/// Null and NotSpecified are inactive, so picking NotSpecified leaves the builder
		/// untouched.
		/// </summary>
		private static bool GetIsActive(PowerProductListFilterItem powerProductListFilterItem)
		{
			return powerProductListFilterItem != null && powerProductListFilterItem.ItemLabelType != PowerProductListFilterItemLabelType.NotSpecified;
		}
	}
}
