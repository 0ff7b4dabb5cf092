/*
 * Tri-state opportunity filter for the current user: null leaves it inactive, true keeps only
 * customers with priority opportunities and false keeps customers with any opportunity.
 * SetNewValue copies the saved setting and raises OnValueChanged only on change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerOpportunityPriorityFilter : CustomerOneFromManyFilter<bool?>
    {
        public CustomerOpportunityPriorityFilter() : base(CustomerFilterType.OpportunityPriority, new List<bool?>()
            {
                true,
                false,
            }, GetIsActive, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => true;

        internal override void SetNewValue(SerializedCustomerFilterValue newValue)
        {
            // object.Equals on the boxed nullables treats two nulls as equal, so no event fires
            // then.
            if (!Equals(Value, newValue.OpportunityPriorityFilterSettings))
            {
                Value = newValue.OpportunityPriorityFilterSettings;
                OnValueChanged();
            }
        }

        private static Task ExecuteSetFilter(CustomerCollectionFilterBuilder filter, bool? value)
        {
            if (value.Value)
            {
                filter.FilterCustomersWithPriorityOpportunitiesOnly(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            }
            else
            {
                filter.FilterCustomersWithAnyOpportunity(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            }

            // The builder call runs synchronously here rather than through CustomTaskScheduler, so
            // an already completed task is returned.
            return Task.FromResult(0);
        }

        private static bool GetIsActive(bool? value)
        {
            return value != null;
        }
    }
}
