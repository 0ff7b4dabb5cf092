/*
 * Applies a "not visited for longer than" choice to a customer query. The base
 * CustomerOneFromManyFilter keeps the selected LastVisitFilterOption in Value, and GetIsActive
 * treats any non-null option as active. ExecuteSetFilter turns the option into a cutoff relative
 * to the current time for the current user. SetNewValue copies the option from a
 * SerializedCustomerFilterValue and raises OnValueChanged only when it differs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerLastVisitFilter : CustomerOneFromManyFilter<LastVisitFilterOption?>
    {
        /// <summary>
        /// The list fixes both the offered options and their order; the two static methods are
        /// handed to the base class as delegates.
        /// </summary>
        internal CustomerLastVisitFilter()
            : base(CustomerFilterType.LastVisit, new List<LastVisitFilterOption?>
            {
                LastVisitFilterOption.MoreThan3DaysAgo,
                LastVisitFilterOption.MoreThan7DaysAgo,
                LastVisitFilterOption.MoreThan14DaysAgo,
                LastVisitFilterOption.MoreThanMonthAgo,
            }, GetIsActive, ExecuteSetFilter)
        {
        }
        internal override bool HasAvailableItems => true;

        internal override void SetNewValue(SerializedCustomerFilterValue value)
        {
            if (Value != value.LastVisit)
            {
                Value = value.LastVisit;
                OnValueChanged();
            }
        }

        /// <summary>
        /// value.Value would throw on null, but the base SetFilter calls this delegate only after
        /// GetIsActive returned true. The builder call runs inside CustomTaskScheduler.Schedule and
        /// is awaited.
        /// </summary>
        private static async Task ExecuteSetFilter(CustomerCollectionFilterBuilder filter, LastVisitFilterOption? value)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                switch (value.Value)
                {
                    case LastVisitFilterOption.MoreThan3DaysAgo:
                        // The cutoff keeps the current time of day, so at 15:30 three days back is
                        // 15:30 three days earlier; CustomerNotVisitedSinceFilter instead trims
                        // its date to midnight.
                        filter.FilterCustomersNotVisitedBewteen(
                            CurrentDateTime.Instance.Get().AddDays(-3),
                            null,
                            ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        break;
                    case LastVisitFilterOption.MoreThan7DaysAgo:
                        filter.FilterCustomersNotVisitedBewteen(
                            CurrentDateTime.Instance.Get().AddDays(-7),
                            null,
                            ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        break;
                    case LastVisitFilterOption.MoreThan14DaysAgo:
                        filter.FilterCustomersNotVisitedBewteen(
                            CurrentDateTime.Instance.Get().AddDays(-14),
                            null,
                            ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        break;
                    // AddMonths counts calendar months, so the span varies: from the 31st of a
                    // month it lands on the last day of a shorter previous month, the 28th, 29th
                    // or 30th.
                    case LastVisitFilterOption.MoreThanMonthAgo:
                        filter.FilterCustomersNotVisitedBewteen(
                            CurrentDateTime.Instance.Get().AddMonths(-1),
                            null,
                            ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        break;
                }
            });
        }

        private static bool GetIsActive(LastVisitFilterOption? value)
        {
            return value != null;
        }
    }
}
