/*
 * Tri-state wholesaler filter: null leaves it inactive, true keeps wholesalers and false keeps
 * non-wholesalers, both applied synchronously on the builder. SetNewValue copies the saved
 * WholesalerStatusValue and raises OnValueChanged only when it differs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerWholesalerStatusFilter : CustomerOneFromManyFilter<bool?>
    {
        internal CustomerWholesalerStatusFilter()
            : base(CustomerFilterType.WholesalerStatus, new List<bool?>()
            {
                true,
                false,
            }, GetIsActive, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => true;

        internal override void SetNewValue(SerializedCustomerFilterValue newValue)
        {
            if (!Equals(Value, newValue.WholesalerStatusValue))
            {
                Value = newValue.WholesalerStatusValue;
                OnValueChanged();
            }
        }

        private static Task ExecuteSetFilter(CustomerCollectionFilterBuilder filter, bool? value)
        {
            // Any value other than true, including null, selects the non-wholesaler branch.
            if (value.HasValue && value.Value)
            {
                filter.FilterCustomersWhereCustomerIsWholesaler();
            }
            else
            {
                filter.FilterCustomersWhereCustomerIsNotWholesaler();
            }

            // The work is synchronous, so a completed task is returned.
            return Task.FromResult(0);
        }

        private static bool GetIsActive(bool? value)
        {
            return value != null;
        }
    }
}
