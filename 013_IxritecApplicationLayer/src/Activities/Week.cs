/*
 * Computes the fixed bounds of the week that contains a given day, with the week starting on the
 * session's configured first weekday.
 */
using System;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
    public class Week
    {
        public Week(DateTime day)
        {
            // Steps back at most six days, then drops the time. For example, with Monday as the
            // first weekday, Thursday 15:30 gives Monday 00:00 through the last tick of Sunday.
            while (day.DayOfWeek != ApplicationSessionContext.Instance.WeekSettings.FirstWeekDay)
            {
                day = day.AddDays(-1);
            }

            this.StartDayOfWeek = new DateTime(day.Year, day.Month, day.Day, 0, 0, 0);
            this.EndDayOfWeek = this.StartDayOfWeek.AddDays(7).AddTicks(-1);
        }

        public DateTime EndDayOfWeek { get; }

        public DateTime StartDayOfWeek { get; }
    }
}
