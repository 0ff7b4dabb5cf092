/*
 * Filters customers by opportunity value compared with an amount under an operator. The holder in
 * Value is created once and only its fields change, and IsActive depends only on the amount.
 * SetFilter converts the operator through FilterSettingOperatorRepository before calling the
 * builder on CustomTaskScheduler. SetNewValue copies amount and operator from saved settings, or
 * clears the amount when none are saved.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerOpportunityValueFilter : CustomerFilter
    {
        private readonly FilterSettingOperatorRepository _repository;

        internal CustomerOpportunityValueFilter()
        {
            Value = new CustomerOpportunityValueFilterValue();
            _repository = new FilterSettingOperatorRepository();
        }

        public override CustomerFilterType Type => CustomerFilterType.OpportunityValue;

        /// <summary>
        /// The property has no setter, so the holder reference stays the same for the filter's
        /// lifetime.
        /// </summary>
        public CustomerOpportunityValueFilterValue Value { get; }

        public override bool IsActive => Value.Value != null;

        internal override bool HasAvailableItems => true;

        public override void ClearValue()
        {
            // Only the amount is cleared; Operator keeps its last value and is reused if an amount
            // is set again.
            Value.Value = null;
        }

        internal override async Task<bool> SetFilter(CustomerCollectionFilterBuilder filter)
        {
            var result = false;

            if (filter != null && IsActive)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Value.Value.Value goes from holder to decimal? to decimal; the IsActive
                    // check above guarantees the amount is non-null.
                    filter.FilterCustomersByOpportunityValue(
                        Value.Value.Value,
                        _repository.TransformComparsionOperatorFromAlToBl(Value.Operator),
                        ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    result = true;
                });
            }

            return result;
        }

        internal override void SetNewValue(SerializedCustomerFilterValue value)
        {
            if (value.OpportunityValueFilterSettings != null)
            {
                var serializedValue = value.OpportunityValueFilterSettings;
                if (Value.Value != serializedValue.Value || Value.Operator != serializedValue.Operator)
                {
                    Value.Value = serializedValue.Value;
                    Value.Operator = serializedValue.Operator;
                    OnValueChanged();
                }
            }
            else
            {
                // This branch raises OnValueChanged even when the filter was already clear, unlike
                // the change-checked branch above.
                ClearValue();
                OnValueChanged();
            }
        }
    }
}
