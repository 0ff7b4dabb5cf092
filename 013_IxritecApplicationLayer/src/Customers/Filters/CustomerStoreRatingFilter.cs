/*
 * Filters customers by store rating against a threshold and operator held in a mutable Value.
 * SetFilter scales the rating with StoreRatingFormater and turns the operator into an open or
 * closed range for FilterCustomersWhereStoreRatingIs, scoped to the current user and run on
 * CustomTaskScheduler. SetNewValue copies operator and rating from saved settings, or clears the
 * rating when none are saved.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.ApplicationLayer.StoreRatings;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerStoreRatingFilter : CustomerFilter
    {
        internal CustomerStoreRatingFilter()
        {
            Value = new CustomerStoreRatingFilterValue();
        }

        public override CustomerFilterType Type => CustomerFilterType.StoreRating;

        public CustomerStoreRatingFilterValue Value { get; private set; }

        public override bool IsActive => Value.Rating != null;

        internal override bool HasAvailableItems => true;

        public override void ClearValue()
        {
            // Only the rating is cleared, which is what IsActive checks; Operator keeps its value.
            Value.Rating = null;
        }

        internal override async Task<bool> SetFilter(CustomerCollectionFilterBuilder filter)
        {
            var result = false;

            // The formatter is created on every call, even when the filter turns out to be
            // inactive.
            var calculator = new StoreRatingFormater(null);

            if (filter != null && IsActive)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // With a scaled rating s, LowerOrEqual gives start null and end s,
                    // HigherOrEqual gives start s and end null, and any other operator gives start
                    // and end both s.
                    var start = Value.Operator == FilterSettingOperator.LowerOrEqual ? 
                        (decimal?)null : 
                        calculator.GetScaledStoreRatingValue(Value.Rating, false);
                    var end = Value.Operator == FilterSettingOperator.HigherOrEqual ?
                        (decimal?)null :
                        calculator.GetScaledStoreRatingValue(Value.Rating, false);

                    var user = ApplicationSessionContext.Instance.CurrentUser;
                    filter.FilterCustomersWhereStoreRatingIs(
                        user.BlUser, 
                        start, 
                        end);

                    result = true;
                });
            }

            return result;
        }

        internal override void SetNewValue(SerializedCustomerFilterValue value)
        {
            if (value.StoreRatingFilterSettings != null)
            {
                var serializedValue = value.StoreRatingFilterSettings;
                if (Value.Operator != serializedValue.Operator || Value.Rating != serializedValue.Rating)
                {
                    Value.Operator = serializedValue.Operator;
                    Value.Rating = serializedValue.Rating;
                    OnValueChanged();
                }
            }
            else
            {
                ClearValue();
                // Raised even if the filter was already clear, unlike the change-checked branch
                // above.
                OnValueChanged();
            }
        }
    }
}
