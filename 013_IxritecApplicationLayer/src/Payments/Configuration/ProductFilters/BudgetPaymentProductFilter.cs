/*
 * Payment product filter for choosing one budget from the budgets it is given; it hands the base
 * class its filter type, the candidate list and two static callbacks, one for activity and one for
 * applying a chosen budget.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.BusinessLayer.Payments;
using Ixritec.ApplicationLayer.Budgets;

namespace Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters
{
    public class BudgetPaymentProductFilter : PaymentProductOneFromManyFilter<BudgetData>
    {
        internal BudgetPaymentProductFilter(IEnumerable<BudgetData> availableValues)
            : base(PaymentProductFilterType.Budget, availableValues, GetIsActive, ExecuteSetFilter) { }

        /// <summary>
        /// True only when at least one budget was supplied, so an empty list offers nothing to
        /// choose.
        /// </summary>
        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        private static Task ExecuteSetFilter(IPaymentProductCollectionFilterBuilder filter, BudgetData budget)
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// A non-null budget marks the filter active and null marks it inactive.
        /// </summary>
        private static bool GetIsActive(BudgetData budget)
        {
            return budget != null;
        }
    }
}
