/*
 * Where an activity comes from: local database, subordinate or external calendar.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum ActivitySourceType
    {
        Database,
        Subordinate,
        ExternalCalendar
    }
}
