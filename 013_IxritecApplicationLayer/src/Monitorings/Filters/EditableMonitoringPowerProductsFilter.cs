/*
 * Filters monitoring products by the customer's minimum must lists, called power product lists
 * here. Items are built once at construction: an "all" item, one item per list when there are
 * several, and a final NotSpecified item. Applying a selection delegates to the chosen item's own
 * SetFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringPowerProductsFilter : EditableMonitoringProductOneFromManyFilter<PowerProductListFilterItem>
    {
        internal EditableMonitoringPowerProductsFilter(Customer customer, SalesTeam salesTeam)
            : base(EditableMonitoringProductFilterType.PowerProducts, GetAvailableValues(customer, salesTeam), GetIsActive, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => AvailableValues.Any();

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filterBuilder, PowerProductListFilterItem powerProductListFilterItem)
        {
            // Each item adds its own condition, so no switch over item kinds is needed here.
            powerProductListFilterItem.SetFilter(filterBuilder);
            return Task.FromResult(0);
        }

        private static IEnumerable<PowerProductListFilterItem> GetAvailableValues(Customer customer, SalesTeam salesTeam)
        {
            // The customer must be non-null. Only lists for the given sales team are loaded.
            MinimumMustListCollection powerProductListCollection = customer.GetMinimumMustLists(new List<SalesTeam> { salesTeam });
            powerProductListCollection.LoadItems();

            // The same flag both adds the per-list entries and changes the label of the "all"
            // item.
            bool hasMultiplePowerList = powerProductListCollection.Count() >= 2;

            List<PowerProductListFilterItem> powerProductListFilterItems = new List<PowerProductListFilterItem>();
            powerProductListFilterItems.Add(new AllPowerProductsFilterItem(hasMultiplePowerList));
            // For example, one list yields two items, "power products only" and NotSpecified.
            // Three lists yield five items: "all power products", three single lists, and
            // NotSpecified.
            if (hasMultiplePowerList)
            {
                powerProductListFilterItems.AddRange(powerProductListCollection.Select(powerProductList => new OnePowerProductListFilterItem(powerProductList)).ToList());
            }
            powerProductListFilterItems.Add(new NotSpecifiedPowerProductsFilterItem());
            return powerProductListFilterItems;
        }

        private static bool GetIsActive(PowerProductListFilterItem powerProductListFilterItem)
        {
            // Selecting NotSpecified, or nothing at all, leaves the filter inactive.
            return powerProductListFilterItem != null && powerProductListFilterItem.ItemLabelType != PowerProductListFilterItemLabelType.NotSpecified;
        }
    }
}
