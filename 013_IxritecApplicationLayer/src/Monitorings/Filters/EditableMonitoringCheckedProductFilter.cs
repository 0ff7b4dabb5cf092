/*
 * Lets the user show all monitoring products, only those marked in the shopping list action
 * column, or only those not marked. The three fixed options go to the base one-from-many filter
 * together with the activity test and the apply step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringCheckedProductFilter : EditableMonitoringProductOneFromManyFilter<FilterCheckedProductOption>
    {
        internal EditableMonitoringCheckedProductFilter() : 
            base(EditableMonitoringProductFilterType.CheckedProduct, FilterProductStatusValues,
                GetIsActive, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// A new list is built on every read, in the order All, checked, not checked.
        /// </summary>
        private static IEnumerable<FilterCheckedProductOption> FilterProductStatusValues
        {
            get => new List<FilterCheckedProductOption>
            {
                FilterCheckedProductOption.All,
                FilterCheckedProductOption.CheckedProducts,
                FilterCheckedProductOption.NotCheckedProducts,
            };
        }

        private static bool GetIsActive(FilterCheckedProductOption filterShoppingListOption)
        {
            // "All" means no restriction, so only the two narrowing options make the filter
            // active.
            return filterShoppingListOption != FilterCheckedProductOption.All;
        }

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter,
            FilterCheckedProductOption filterCheckedProductOption)
        {
            // The All option matches no case, so it adds no condition to the builder and the
            // product set is left unrestricted.
            switch (filterCheckedProductOption)
            {
                case FilterCheckedProductOption.CheckedProducts:
                    // "Checked" here means the product has the shopping list action marked.
                    filter.FilterMonitoringProductsWithMarkedAction(ActionColumnType.ShoppingList);
                    break;
                case FilterCheckedProductOption.NotCheckedProducts:
                    filter.FilterMonitoringProductsWithoutMarkedAction(ActionColumnType.ShoppingList);
                    break;
            }
            return Task.FromResult(0);
        }
    }
}
