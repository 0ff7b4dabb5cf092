/*
 * Offers the customer's minimum must lists for one sales team as a single-choice product filter,
 * in the same shape as the listing filter. The lists are loaded once, at construction, and wrapped
 * in PowerProductListFilterItem objects. When the base SetFilter runs with an active value,
 * ExecuteSetFilter delegates to that item, which adds its own conditions to the builder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class CompensatedPowerProductsFilter : CompensatedProductOneFromManyFilter<PowerProductListFilterItem>
    {
        internal CompensatedPowerProductsFilter(Customer customer, SalesTeam salesTeam)
            : base(
                CompensatedProductFilterType.PowerProducts,
                GetAvailableValues(customer, salesTeam),
                GetIsActive,
                ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filterBuilder,
            PowerProductListFilterItem powerProductListFilterItem)
        {
            powerProductListFilterItem.SetFilter(filterBuilder);

            return Task.FromResult(0);
        }

        private static IEnumerable<PowerProductListFilterItem> GetAvailableValues(Customer customer, SalesTeam salesTeam)
        {
            // customer is dereferenced here, so a null customer fails during construction.
            var powerProductListCollection = customer.GetMinimumMustLists(new[] { salesTeam });
            powerProductListCollection.LoadItems();

            // Example: two lists give All, both lists and NotSpecified, four items in all. A
            // single list gives only All and NotSpecified, with All told there is not more than
            // one. At least two items always exist, so HasAvailableItems is always true.
            var hasMoreThanOne = powerProductListCollection.Count() >= 2;

            var powerProductListFilterItems = new List<PowerProductListFilterItem>();
            powerProductListFilterItems.Add(new AllPowerProductsFilterItem(customer, salesTeam, hasMoreThanOne));
            if (hasMoreThanOne)
            {
                powerProductListFilterItems.AddRange(powerProductListCollection
                    .Select(powerProductList => new OnePowerProductListFilterItem(powerProductList, customer, salesTeam))
                    .ToList());
            }
            powerProductListFilterItems.Add(new NotSpecifiedPowerProductsFilterItem());

            return powerProductListFilterItems;
        }

        /// <summary>
        /// Null and the NotSpecified item both count as inactive, so choosing NotSpecified leaves
        /// the builder unchanged and SetFilter returns false.
        /// </summary>
        private static bool GetIsActive(PowerProductListFilterItem powerProductListFilterItem)
        {
            return powerProductListFilterItem != null &&
                (powerProductListFilterItem.ItemLabelType != PowerProductListFilterItemLabelType.NotSpecified);
        }
    }
}
