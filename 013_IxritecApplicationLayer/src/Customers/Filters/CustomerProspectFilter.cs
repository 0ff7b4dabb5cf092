/*
 * Tri-state prospect filter: null leaves it inactive, true keeps prospects and false keeps
 * non-prospects, both applied synchronously on the builder. SetNewValue copies the saved
 * ProspectValue and raises OnValueChanged only when it differs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerProspectFilter : CustomerOneFromManyFilter<bool?>
    {
        internal CustomerProspectFilter()
            : base(CustomerFilterType.Prospect, new List<bool?>()
            {
                true,
                false,
            }, GetIsActive, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => true;

        internal override void SetNewValue(SerializedCustomerFilterValue newValue)
        {
            // object.Equals treats two nulls as equal, so clearing an already empty value raises
            // no event.
            if (!Equals(Value, newValue.ProspectValue))
            {
                Value = newValue.ProspectValue;
                OnValueChanged();
            }
        }

        private static Task ExecuteSetFilter(CustomerCollectionFilterBuilder filter, bool? value)
        {
            // Any value other than true, including null, selects the non-prospect branch.
            if (value.HasValue && value.Value)
            {
                filter.FilterCustomerWithProspect();
            }
            else
            {
                filter.FilterCustomerWithoutProspect();
            }

            return Task.FromResult(0);
        }

        private static bool GetIsActive(bool? value)
        {
            return value != null;
        }
    }
}
