/*
 * A calendar item for a location point, with start, end, calendar date and a location type that
 * only code in the assembly can change after construction.
 */
using System;

namespace Ixritec.ApplicationLayer.Activities
{
    public class LocationPoint : ICalendarItem
    {
        internal LocationPoint(DateTime start, DateTime end, DateTime calendarDate, LocationTypePoint locationTypePoint)
        {
            Start = start;
            End = end;
            CalendarDate = calendarDate;
            this.LocationTypePoint = locationTypePoint;
        }

        public CalendarItemType CalendarItemType => CalendarItemType.LocationPoint;
        public System.DateTime Start { get; }

        public System.DateTime End { get; }
        public LocationTypePoint LocationTypePoint { get; private set; }

        public System.DateTime CalendarDate { get; }

        /// <summary>
        /// Two points are equal when Start, End and LocationTypePoint match. CalendarDate is not
        /// compared, and any object that is not a LocationPoint is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var pars = obj as LocationPoint;
            if (pars != null)
            {
                if (pars.Start.Equals(this.Start))
                    if (pars.End.Equals(this.End))
                       return pars.LocationTypePoint.Equals(this.LocationTypePoint);
            }
            return false;
        }
        internal void SetLocationTypePoint(LocationTypePoint locationTypePoint)
        {
            this.LocationTypePoint = locationTypePoint;
        }
    }
}
