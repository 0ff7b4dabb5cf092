/*
 * A travel-time slot in the calendar, tied to a related calendar item, that compares the route
 * service's travel estimate with the slot's own length to report a status. Start and End bound the
 * slot. ExpectedDuration starts from the optional TravelTimeData and can be cleared later.
 * Identifier builds a text key from the slot times, expected minutes and the related item, and
 * Equals compares two slots by that key. GetDistance converts the stored metres to the requested
 * unit.
 */
using System;

namespace Ixritec.ApplicationLayer.Activities
{
    public class TravelTime : ICalendarItem
    {
        private const string PrefixIdentifier = "Time";
        /// <summary>
        /// Length of the international mile in metres, used to convert distances to miles.
        /// </summary>
        private const double MetresInMile = 1609.344; //meters

        private readonly TravelTimeData _travelTimeData;

        internal TravelTime(DateTime start, DateTime end, DateTime calendarDate, TravelTimeData travelTimeData, ICalendarItem calendarItem)
        {
            Start = start;
            End = end;
            CalendarDate = calendarDate;
            _travelTimeData = travelTimeData;
            // Null data leaves ExpectedDuration null, which Identifier renders as "NULL".
            ExpectedDuration = _travelTimeData?.TravelTimeToActivity;
            RelatedCalendarItem = calendarItem;
        }

        public CalendarItemType CalendarItemType => CalendarItemType.TravelTime;

        public DateTime Start { get; }

        public DateTime End { get; }

        public DateTime CalendarDate { get; }

        /// <summary>
        /// End minus Start; this is negative if End precedes Start.
        /// </summary>
        public TimeSpan CurrentDuration => End.Subtract(Start);

        public TimeSpan? ExpectedDuration { get; private set; }

        public TravelTimeStatus Status
        {
            get
            {
                // Null data gives NoLoaded and failed processing gives ErrorLoaded. Otherwise a
                // 25-minute travel time in a 20-minute slot gives IsNotLargeEnough, while exactly
                // 20 minutes or no travel time gives IsOk. This check uses the data's travel time,
                // not ExpectedDuration, so ClearExpectedDuration does not change the status.
                if (_travelTimeData is null)
                {
                    return TravelTimeStatus.NoLoaded;
                }
                else if (!_travelTimeData.SuccessfullyProcessed)
                {
                    return TravelTimeStatus.ErrorLoaded;
                }
                else
                {
                    if (_travelTimeData.TravelTimeToActivity.HasValue && _travelTimeData.TravelTimeToActivity > CurrentDuration)
                    {
                        return TravelTimeStatus.IsNotLargeEnough;
                    }
                    else
                    {
                        return TravelTimeStatus.IsOk;
                    }
                }
            }
        }

        public ICalendarItem RelatedCalendarItem { get; }

        internal string Identifier
        {
            get
            {
                // Key is Time{start}_{end}_{minutes}_{item}, with times as yyyyMMddHHmm. An
                // expected 25 minutes contributes "25", none contributes "NULL", and minutes use
                // the current culture's number format. A related item that is not of Activity type
                // must be a LocationPoint, or the cast throws.
                return
                    PrefixIdentifier
                    + Start.ToString("yyyyMMddHHmm")
                    + "_"
                    + End.ToString("yyyyMMddHHmm")
                    + "_"
                    + (ExpectedDuration.HasValue ? ExpectedDuration.Value.TotalMinutes.ToString() : "NULL")
                    + "_"
                    + (RelatedCalendarItem.CalendarItemType.Equals(CalendarItemType.Activity)
                    ? ((Activity)RelatedCalendarItem).UniqueIdentifier
                    : ((LocationPoint)RelatedCalendarItem).LocationTypePoint.ToString());
            }
        }

        public override bool Equals(object obj)
        {
            // Equality follows Identifier, so clearing the expected duration changes which slots
            // compare equal.
            return (obj is TravelTime other) && other.Identifier.Equals(Identifier);
        }

        /// <summary>
        /// Metoda vracia hodnotu a jednotku vzdialenosti.
        /// </summary>
        /// <param name="unit">Jednotka kolacionej vzdialenosti</param>
        public double? GetDistance(DistanceUnit unit)
        {
            // Stays null when there is no data, no stored distance, or the unit is not one of the
            // two handled here.
            double? distance = null;
            if (_travelTimeData != null && _travelTimeData.DistanceInMetersToActivity != null)
            {
                switch (unit)
                {
                    case DistanceUnit.Kilometre:
                        // Divides by 1000.0 so the result is fractional: 2500 m gives 2.5 km.
                        distance = _travelTimeData.DistanceInMetersToActivity / 1000.0;
                        break;
                    case DistanceUnit.Mile:
                        // 3218.688 m gives 2 miles.
                        distance = _travelTimeData.DistanceInMetersToActivity / MetresInMile;
                        break;
                    default:
                        break;
                }
            }
            return distance;
        }

        internal void ClearExpectedDuration()
        {
            // Identifier then renders the minutes part as "NULL"; Status is unaffected.
            ExpectedDuration = null;
        }
    }
}
