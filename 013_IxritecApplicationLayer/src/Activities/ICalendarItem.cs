/*
 * Calendar entry with its kind, start and end, and a separate CalendarDate.
 */
using System;

namespace Ixritec.ApplicationLayer.Activities
{
    public interface ICalendarItem
    {
        #region Public members

        CalendarItemType CalendarItemType { get; }

        DateTime Start { get; }
        DateTime End { get; }
        DateTime CalendarDate { get; }

        #endregion
    }
}
