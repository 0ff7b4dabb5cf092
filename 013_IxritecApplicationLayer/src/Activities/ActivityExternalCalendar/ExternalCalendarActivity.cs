/*
 * Abstract, read-only view of an activity taken from an external calendar; subclasses supply every
 * value, and this class holds no state or behavior of its own.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar
{
    /// <summary>
    /// Object, representing external activity in a calendar, which is represented by this Ixritec instance.
    /// </summary>
    internal abstract class ExternalCalendarActivity
    {
        internal abstract List<ExternalCalendarActivityUser> Attendees { get; }

        internal abstract ActivityExternalCalendarSource Calendar { get; }

        /// <summary>
        /// End, Priority and Start are nullable, so an activity may arrive without a time span or
        /// priority, and readers must handle null.
        /// </summary>
        internal abstract DateTime? End { get; }

        internal abstract ExternalCalendarActivityUser Host { get; }

        internal abstract string Location { get; }

        internal abstract string Note { get; }

        internal abstract ExternalCalendarActivityPriority? Priority { get; }
        internal abstract DateTime? Start { get; }
        internal abstract string Title { get; }

        internal abstract string UniqueIdentifier { get; }
    }
}
