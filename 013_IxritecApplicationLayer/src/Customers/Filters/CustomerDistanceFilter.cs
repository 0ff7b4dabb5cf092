/*
 * Restricts a customer list to customers whose distance from the device's current position lies
 * within an optional lower and upper bound. Both bounds live in one mutable value object, and
 * setting either bound makes the filter active. SetFilter first reads the current coordinates from
 * the session. It then asks the builder, on a scheduled task, to apply the range. SetNewValue
 * copies the bounds from a deserialized settings object and raises the change notification only
 * when they differ, or clears both bounds when no distance section is present.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    using System;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Infrastructure;
    using Ixritec.BusinessLayer.Customers;

    public class CustomerDistanceFilter : CustomerFilter
    {
        internal CustomerDistanceFilter()
        {
            this.Value = new CustomerDistanceFilterValue();
        }

        public override CustomerFilterType Type => CustomerFilterType.Distance;

        public CustomerDistanceFilterValue Value { get; private set; }

        /// <summary>
        /// One bound is enough to activate the filter; the other may stay null and is handed to the
        /// builder as null.
        /// </summary>
        public override bool IsActive => this.Value.To.HasValue || this.Value.From.HasValue;

        internal override bool HasAvailableItems => true;

        public override void ClearValue()
        {
            this.Value.From = null;
            this.Value.To = null;
        }

        internal override async Task<bool> SetFilter(CustomerCollectionFilterBuilder filter)
        {
            bool result = false;
            // Without a builder or without any bound, nothing is scheduled and false is returned.
            if (filter != null && this.IsActive)
            {
                GeographicCoordinates currentCoordinates =
                    await ApplicationSessionContext.Instance.GetCurrentGeographicCoordinatesAsync(false);
                // With no current position the range cannot be applied, so the filter reports
                // false and the builder is left untouched.
                if (currentCoordinates != null)
                {
                    await
                        CustomTaskScheduler.Schedule(
                            () =>
                                {
                                    filter.FilterCustomersWhereDistanceIsInRange(
                                        this.Value.From,
                                        this.Value.To,
                                        currentCoordinates.GeographicCoordinatesBl);
                                    // The flag is set inside the scheduled delegate, and the await
                                    // above guarantees it has run before the value is returned.
                                    result = true;
                                });
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        internal override void SetNewValue(SerializedCustomerFilterValue value)
        {
            SerializedDistanceFilterSettings setting = value.DistanceFilterSettings;
            if (setting != null)
            {
                var actualValue = this.Value;
                // Nullable decimals compare lifted: a null bound equals a null bound, so a stored
                // From of 5 with no To matches a current From of 5 with no To, and no event is
                // raised.
                if (actualValue.From != setting.From || actualValue.To != setting.To)
                {
                    this.Value.From = setting.From;
                    this.Value.To = setting.To;
                    this.OnValueChanged();
                }
            }
            else
            {
                // A missing distance section counts as cleared, and the notification is raised
                // even when both bounds were already null.
                this.ClearValue();
                this.OnValueChanged();
            }
        }
    }
}
