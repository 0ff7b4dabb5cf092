using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// PowerProducts Filter
    /// </summary>
    public class PowerProductsFilter : OrderProductOneFromManyFilter<PowerProductListFilterItem>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="order">order</param>
       internal PowerProductsFilter(Order order)
            : base(OrderProductFilterType.PowerProducts,
                GetAvailableValues(order), GetIsActive, ExecuteSetFilter)
        {
        }
        /// <summary>
        /// returns true if filter has available items
        /// if its AvailableValues.Lenght 0 
        /// return false
        /// </summary>
        internal override bool HasAvailableItems
        {
            // Always true, because GetAvailableValues always adds at least the All and
            // NotSpecified items.
            get { return AvailableValues.Any(); }
        }
        /// <summary>
        /// Execute Set Filter for PowerProductListFilterItem
        /// </summary>
        /// <param name="filter">filter</param>
        /// <param name="order">order</param>
        /// <param name="powerProductListFilterItem">power ProductList FilterItem</param>
        /// <returns>Task that sets the filter of powerProductListFilterItem</returns>
       private static async Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Order order, PowerProductListFilterItem powerProductListFilterItem)
        {
            // The item's synchronous SetFilter runs through CustomTaskScheduler instead of on the
            // caller's thread.
            await CustomTaskScheduler.Schedule(() => powerProductListFilterItem.SetFilter(filter, order));
        }

       /// <summary>
       /// Get Available Values
       /// </summary>
       /// <param name="order">order</param>
       /// <returns>filter items for the power product lists of the customer</returns>
        private static IEnumerable<PowerProductListFilterItem> GetAvailableValues(Order order)
        {
           // The customer's must-stock lists are fetched for the order's sales team only. The
           // order and its customer must not be null.
           MinimumMustListCollection minimumMustListCollection = order.Customer.GetMinimumMustLists(new[] { order.SalesTeam });
           // The items are loaded before they are counted below.
           minimumMustListCollection.LoadItems();
            // At least two lists are needed to offer a choice. With 0 or 1 list, only the All item
            // (flagged false) and the NotSpecified item are offered.
            bool isPowerProductListAvailable = minimumMustListCollection.Count() >= 2;
            var powerProducts = new List<PowerProductListFilterItem>();
            // The All item always comes first, which is what SetPositiveValue selects.
            powerProducts.Add(new AllPowerProductsFilterItem(isPowerProductListAvailable));
            if (isPowerProductListAvailable)
            {
                // One entry is added per list. For example, 3 lists give All, three named lists
                // and NotSpecified: 5 items.
                powerProducts.AddRange(minimumMustListCollection.Select(powerProductList => new OnePowerProductListFilterItem(powerProductList)));
            }
            // NotSpecified always comes last and counts as inactive.
            powerProducts.Add(new NotSpecifiedPowerProductsFilterItem());
            return powerProducts;
        }

       /// <summary>
       /// Set PositiveValue
       /// </summary>
       internal void SetPositiveValue()
       {
           // The guard is there for an empty sequence; GetAvailableValues itself always yields at
           // least two items.
           if (AvailableValues.Any())
           {
               // Selects the first option, the All item, and then notifies listeners of the
               // change.
               Value = AvailableValues.First();
               RaiseValueChanged();
           }
       }

        /// <summary>
        /// GetIsActive(OrderProductOneFromManyFilter) is true if current Value is not null
        /// </summary>
        /// <param name="powerProductListFilterItem">Value</param>
        /// <returns>
        /// true if Value != null
        /// false if Value is the not specified item
        /// </returns>
        private static bool GetIsActive(PowerProductListFilterItem powerProductListFilterItem)
        {
            // Both null and the NotSpecified item mean the filter is off.
            return powerProductListFilterItem != null &&
                   powerProductListFilterItem.ItemLabelType != PowerProductListFilterItemLabelType.NotSpecified;
        }
    }
}
