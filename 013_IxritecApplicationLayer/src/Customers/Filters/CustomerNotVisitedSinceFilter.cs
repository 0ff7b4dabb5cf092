/*
 * Filters customers by a "not visited since" date: a non-null Value makes the filter active, and
 * SetFilter passes that date, trimmed to midnight, to FilterCustomersNotVisitedBewteen for the
 * current user on CustomTaskScheduler.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerNotVisitedSinceFilter : CustomerFilter
    {
        internal CustomerNotVisitedSinceFilter()
        {
        }

        public override CustomerFilterType Type => CustomerFilterType.NotVisitedSince;

        public DateTime? Value { get; set; }

        public override bool IsActive => Value != null;

        internal override bool HasAvailableItems => true;

        public override void ClearValue()
        {
            Value = null;
        }

        internal override async Task<bool> SetFilter(CustomerCollectionFilterBuilder filter)
        {
            var result = false;
         
            if(filter != null && IsActive)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Value.Value.Date drops the time of day, so a value at 15:30 is applied as
                    // midnight of the same day.
                    filter.FilterCustomersNotVisitedBewteen(
                        Value.Value.Date,
                        null,
                        ApplicationSessionContext.Instance.CurrentUser.BlUser);

                    // result is set inside the scheduled action and read only after the await
                    // completes; with a null builder or no date it stays false.
                    result = true;
                });
            }

            return result;
        }

        internal override void SetNewValue(SerializedCustomerFilterValue value)
        {
            // Two nulls compare equal, so clearing an already empty value raises no event.
            if (Value != value.NotVisitedSince)
            {
                Value = value.NotVisitedSince;
                OnValueChanged();
            }
        }
    }
}
