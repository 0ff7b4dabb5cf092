/*
 * Computes default delivery dates for orders. Basic mode walks forward day by day from the
 * supplied current date. It skips days excluded by the skipDays mode (the user's configured
 * weekend days, non-working days from NonWorkingDaysRepository, both, or none) and days the
 * customer's weekday delivery flags exclude. Scheduled-visits mode instead returns the start of
 * the customer's first scheduled or confirmed activity from today onward. The day sequences are
 * infinite lazy enumerables, so a search ends only when First finds a match.
 * IsPossibleToSetDeliveryDate is checked first so that no search starts when the customer flags or
 * weekend rules rule out every weekday.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.WorkingDay;
using Ixritec.BusinessLayer.Users;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal class DeliveryDateCalculator
    {
        /// <summary>
        /// Returns null when no delivery day is possible. Example: days = 2, skipDays "Weekends",
        /// today Friday, weekend Sat/Sun, customer delivers Mon–Fri. NextDaysFrom yields Sat, Sun,
        /// Mon, Tue; the filter leaves Mon, Tue; Skip(1) gives Tue.
        /// </summary>
        internal DateTime? GetDefaultDateBasic(Func<DateTime> getCurrentDate, string daysFromNow, string skipDays, ICustomerSTData customerStData, User user)
        {
            var defaultDate = default(DateTime?);

            if (IsPossibleToSetDeliveryDate(skipDays, customerStData, user))
            {
                // A value that does not parse leaves days at 0, so it behaves like zero and today
                // itself may be chosen.
                int.TryParse(daysFromNow, out int days);

                defaultDate = days <= 0 ?
                    NextBusinessDay(getCurrentDate, skipDays, customerStData, user) :
                    NextBusinessDayAfter(getCurrentDate, skipDays, days - 1, customerStData, user);
            }
            return defaultDate;
        }

        /// <summary>
        /// Ignores the calendar and customer weekday rules entirely and returns null when no
        /// planned activity is found.
        /// </summary>
        internal DateTime? GetDefaultDateScheduledVisits(Func<DateTime> getCurrentDate, ICustomerSTData customerStData, Customer customer, User user)
        {
            Activity nextPlannedActivity = GetNextPlannedActivity(customer, user);

            if (nextPlannedActivity != null)
            {
                return nextPlannedActivity.Start;
            }
            return null;
        }

        /// <summary>
        /// Any skipDays value other than the three handled ones, including "None", leaves the day
        /// allowed.
        /// </summary>
        internal bool CanDeliverOnDayConsideringWeekendsAndNonWorkingDays(DateTime day, String skipDays, User user)
        {
            bool result = true;
            switch (skipDays)
            {
                case "Weekends":
                    result = !user.Configuration.WeekendDays.Contains(day.DayOfWeek);
                    break;
                case "NonWorkingDays":
                    // A new repository is created on every call, so each day checked in a search
                    // triggers its own lookup.
                    result = !new NonWorkingDaysRepository().GetDayIsNonWorkingDay(day);
                    break;
                case "NonWorkingDaysAndWeekends":
                    result = !(user.Configuration.WeekendDays.Contains(day.DayOfWeek) || new NonWorkingDaysRepository().GetDayIsNonWorkingDay(day));
                    break;
                case "None":
                    break;

            }
            return result;
        }

        /// <summary>
        /// The time window starts at today's date from the system clock, not from a supplied date
        /// delegate. The result is the first item the loaded collection yields.
        /// </summary>
        private Activity GetNextPlannedActivity(Customer customer, User user)
        {
            var activityCollectionFilterBuilder = new ActivityCollectionFilterBuilder();

            activityCollectionFilterBuilder.FilterActivitiesWitihinTimeSpan(DateTime.Now.Date, DateTime.MaxValue);

            var activityCollection = new ActivityCollection(user, customer,
                new[] { ActivityStatus.Scheduled, ActivityStatus.Confirmed });

            activityCollection.LoadItems(activityCollectionFilterBuilder);

            return activityCollection.FirstOrDefault();
        }

        /// <summary>
        /// False when the customer has no delivery weekday flagged. In the two weekend modes, at
        /// least one flagged weekday must fall outside the user's weekend days. Other modes always
        /// pass.
        /// </summary>
        private bool IsPossibleToSetDeliveryDate(string skipDays, ICustomerSTData customerStData, User user)
        {
            bool result = true;

            if (AllCustomerDeliveryDatesAreFalse(customerStData))
            {
                result = false;
            }
            else if (skipDays == "Weekends" || skipDays == "NonWorkingDaysAndWeekends")
            {
                result = ExistDeliveryDayExceptWeekends(customerStData, user);
            }
            return result;
        }

        /// <summary>
        /// The customer weekday check runs after Skip, so the skipped days are counted by calendar
        /// rules alone. The customer check only chooses among the remaining days.
        /// </summary>
        private DateTime NextBusinessDayAfter(Func<DateTime> getCurrentDate, string skipDays, int daysCount, ICustomerSTData customerStData, User user)
        {
            return NextDaysFrom(getCurrentDate).
                Where(x => CanDeliverOnDayConsideringWeekendsAndNonWorkingDays(x, skipDays, user)).
                Skip(daysCount).
                First(x => CanCustomerDeliverOnDay(x.DayOfWeek, customerStData));
        }

        /// <summary>
        /// Starts with today, so a day that passes both checks today is returned unchanged.
        /// </summary>
        private DateTime NextBusinessDay(Func<DateTime> getCurrentDate, string skipDays, ICustomerSTData customerStData, User user)
        {
            return DaysFrom(getCurrentDate).
                First(x => CanDeliverOnDayConsideringWeekendsAndNonWorkingDays(x, skipDays, user) && CanCustomerDeliverOnDay(x.DayOfWeek, customerStData));
        }

        /// <summary>
        /// No flagged weekday means no customer restriction, so every day is accepted here.
        /// </summary>
        private bool CanCustomerDeliverOnDay(DayOfWeek dayOfWeek, ICustomerSTData customerStData)
        {
            if (AllCustomerDeliveryDatesAreFalse(customerStData))
                return true;

            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    return customerStData.IsDeliveryDayAlsoOnMonday;
                case DayOfWeek.Tuesday:
                    return customerStData.IsDeliveryDayAlsoOnTuesday;
                case DayOfWeek.Wednesday:
                    return customerStData.IsDeliveryDayAlsoOnWednesday;
                case DayOfWeek.Thursday:
                    return customerStData.IsDeliveryDayAlsoOnThursday;
                case DayOfWeek.Friday:
                    return customerStData.IsDeliveryDayAlsoOnFriday;
                case DayOfWeek.Saturday:
                    return customerStData.IsDeliveryDayAlsoOnSaturday;
                case DayOfWeek.Sunday:
                    return customerStData.IsDeliveryDayAlsoOnSunday;
            }
            return true;
        }

        private bool AllCustomerDeliveryDatesAreFalse(ICustomerSTData customerStData)
        {
            return !(customerStData.IsDeliveryDayAlsoOnMonday || customerStData.IsDeliveryDayAlsoOnTuesday || customerStData.IsDeliveryDayAlsoOnWednesday ||
                customerStData.IsDeliveryDayAlsoOnThursday || customerStData.IsDeliveryDayAlsoOnFriday || customerStData.IsDeliveryDayAlsoOnSaturday || customerStData.IsDeliveryDayAlsoOnSunday);
        }

        /// <summary>
        /// Example: a customer flagged only for Saturday with weekend Sat/Sun gives false, and no
        /// default date is set.
        /// </summary>
        private bool ExistDeliveryDayExceptWeekends(ICustomerSTData customerStData, User user)
        {
            bool resultFound = false;
            List<DayOfWeek> customerDeliveryDayOfWeek = GetCustomerDeliveryDayOfWeek(customerStData);
            var weekendDays = user.Configuration.WeekendDays;
            foreach (var weekDay in customerDeliveryDayOfWeek)
            {
                if (!weekendDays.Contains(weekDay))
                {
                    resultFound = true;
                    break;
                }
            }
            return resultFound;
        }

        private List<DayOfWeek> GetCustomerDeliveryDayOfWeek(ICustomerSTData customerStData)
        {
            List<DayOfWeek> result = new List<DayOfWeek>();
            if(customerStData.IsDeliveryDayAlsoOnMonday)
                result.Add(DayOfWeek.Monday);
            if(customerStData.IsDeliveryDayAlsoOnTuesday)
                result.Add(DayOfWeek.Tuesday);
            if(customerStData.IsDeliveryDayAlsoOnWednesday)
                result.Add(DayOfWeek.Wednesday);
            if(customerStData.IsDeliveryDayAlsoOnThursday)
                result.Add(DayOfWeek.Thursday);
            if(customerStData.IsDeliveryDayAlsoOnFriday)
                result.Add(DayOfWeek.Friday);
            if(customerStData.IsDeliveryDayAlsoOnSaturday)
                result.Add(DayOfWeek.Saturday);
            if(customerStData.IsDeliveryDayAlsoOnSunday)
                result.Add(DayOfWeek.Sunday);
            return result;
        }

        /// <summary>
        /// Calls getCurrentDate for every element, so a clock-based delegate is re-read on each
        /// step of the search.
        /// </summary>
        private IEnumerable<DateTime> DaysFrom(Func<DateTime> getCurrentDate)
        {
            for (int i = 0; ; i++)
            {
                yield return getCurrentDate().AddDays(i);
            }
        }

        /// <summary>
        /// Starts at offset 1, so today is never a candidate.
        /// </summary>
        private IEnumerable<DateTime> NextDaysFrom(Func<DateTime> getCurrentDate)
        {
            for (int i = 1; ; i++)
            {
                yield return getCurrentDate().AddDays(i);
            }
        }
    }
}
