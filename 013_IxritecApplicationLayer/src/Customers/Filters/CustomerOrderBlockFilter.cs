/*
 * Tri-state order block filter registered as CustomerFilterType.DocumentBlock: null leaves it
 * inactive, true keeps customers with an order block and false keeps those without. SetNewValue
 * copies the saved OrderBlockValue and raises OnValueChanged only when it differs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerOrderBlockFilter : CustomerOneFromManyFilter<bool?>
    {
        internal CustomerOrderBlockFilter()
            : base(CustomerFilterType.DocumentBlock, new List<bool?>()
            {
                true,
                false,
            }, GetIsActive, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => true;

        internal override void SetNewValue(SerializedCustomerFilterValue newValue)
        {
            if (!Equals(Value, newValue.OrderBlockValue))
            {
                Value = newValue.OrderBlockValue;
                OnValueChanged();
            }
        }

        private static Task ExecuteSetFilter(CustomerCollectionFilterBuilder filter, bool? value)
        {
            // Any value other than true, including null, takes the else branch.
            if (value.HasValue && value.Value)
            {
                filter.FilterCustomersWithOrderBlock();
            }
            else
            {
                filter.FilterCustomersWithoutOrderBlock();
            }

            // Both builder calls run synchronously, so a completed task is returned.
            return Task.FromResult(0);
        }

        private static bool GetIsActive(bool? value)
        {
            return value != null;
        }
    }
}
