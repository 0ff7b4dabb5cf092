/*
 * A single-select filter on whether a product is on the shopping list held by the ProductBasket
 * singleton. All applies nothing, and the other two add primary-key conditions built from the
 * basket's product ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public class EditableMonitoringShoppingListFilter : EditableMonitoringProductOneFromManyFilter<FilterShoppingListOption>
	{
		internal EditableMonitoringShoppingListFilter() 
            : base(EditableMonitoringProductFilterType.ShoppingList, FilterProductStatusValues, GetIsActive, ExecuteSetFilter)
		{
		}

		internal override bool HasAvailableItems => AvailableValues.Any();

        private static IEnumerable<FilterShoppingListOption> FilterProductStatusValues
            => new List<FilterShoppingListOption>
            {
                FilterShoppingListOption.All,
                FilterShoppingListOption.OnShoppingList,
                FilterShoppingListOption.NotOnShoppingList
            };

        private static bool GetIsActive(FilterShoppingListOption filterShoppingListOption)
            => filterShoppingListOption != FilterShoppingListOption.All;

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, FilterShoppingListOption filterShoppingListOption)
        {
            switch (filterShoppingListOption)
            {
                // The basket ids go in the second argument for OnShoppingList and in the first for
                // NotOnShoppingList, with null in the other slot. The two options differ only in
                // which argument carries the ids.
                case FilterShoppingListOption.OnShoppingList:
                    // The ids are read from the basket when the filter is applied, not when it is
                    // constructed, so later basket changes are picked up.
                    filter.AddFilterPrimaryKeys(null, ProductBasket.Instance.ProductInternalIds);
                    break;
                case FilterShoppingListOption.NotOnShoppingList:
                    filter.AddFilterPrimaryKeys(ProductBasket.Instance.ProductInternalIds, null);
                    break;
            }

            return Task.FromResult(0);
        }
	}
}
