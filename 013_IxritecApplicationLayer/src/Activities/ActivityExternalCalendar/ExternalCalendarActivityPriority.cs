/*
 * Priority levels for external calendar activities, with implicit values 0 to 2.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar
{
    internal enum ExternalCalendarActivityPriority
    {
        Low,
        Normal,
        High
    }
}
