/*
 * A single-choice filter over a customer's minimum must lists. Its choices are computed once at
 * construction: an all-lists item first, one item per list only when the customer has two or more
 * lists, and a not-specified item last. Applying the filter hands the builder to the chosen item's
 * own SetFilter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products.Filters
{
    public class PowerProductsFilter : ProductOneFromManyFilter<PowerProductListFilterItem> {
        #region constructors
        internal PowerProductsFilter(Customer customer, IEnumerable<SalesTeam> salesTeams)
            : base(ProductFilterType.PowerProducts, GetAvailableValues(customer, salesTeams), GetIsActive, ExecuteSetFilter) {
        }
        #endregion
        #region properties
        internal override bool HasAvailableItems => AvailableValues.Any();
        /// <summary>
        /// The two fixed items are always present, so a count above 2 means per-list items were
        /// added. With 3 lists, 1 + 3 + 1 = 5 is true; with 1 list only the 2 fixed items remain,
        /// which gives false.
        /// </summary>
        internal bool HasMultiplePowerProductList => AvailableValues.Count() > 2;
        #endregion
        #region methods
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filterBuilder, PowerProductListFilterItem powerProductListFilterItem) {
            powerProductListFilterItem.SetFilter(filterBuilder);
            return Task.FromResult(0);
        }
        private static IEnumerable<PowerProductListFilterItem> GetAvailableValues(Customer customer, IEnumerable<SalesTeam> salesTeams) {
            // customer is dereferenced here, so construction needs a non-null customer; the lists
            // are loaded once, before they are counted.
            MinimumMustListCollection minimumMustLists = customer.GetMinimumMustLists(salesTeams);
            minimumMustLists.LoadItems();
            bool hasMultipleLists = minimumMustLists.Count() >= 2;
            var availableItems = new List<PowerProductListFilterItem>();

            availableItems.Add(new AllPowerProductsFilterItem(customer, salesTeams, hasMultipleLists));
            if (hasMultipleLists)
            {
                availableItems.AddRange(minimumMustLists.Select(powerProductList => new OnePowerProductListFilterItem(powerProductList, customer, salesTeams)).ToList());
            }
            availableItems.Add(new NotSpecifiedPowerProductsFilterItem());


            return availableItems;
        }

        private static bool GetIsActive(PowerProductListFilterItem powerProductListFilterItem) {
            // Null and NotSpecified are inactive, so the base never applies either.
            return powerProductListFilterItem != null && powerProductListFilterItem.ItemLabelType != PowerProductListFilterItemLabelType.NotSpecified;
        }
        #endregion
    }
}
