/*
 * Holds the first day of the week and the weekend days. WeekendDays returns the stored list
 * itself, so changes made through it are seen by every holder of this instance.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Core
{
    public class WeekSettings
    {
        private readonly DayOfWeek _firstWeekDay;
        private readonly List<DayOfWeek> _weekendDays;

        internal WeekSettings(DayOfWeek firstWeekDay, List<DayOfWeek> weekendDays)
        {
            _firstWeekDay = firstWeekDay;
            _weekendDays = weekendDays;
        }

        public DayOfWeek FirstWeekDay => _firstWeekDay;

        public List<DayOfWeek> WeekendDays => _weekendDays;
    }
}
