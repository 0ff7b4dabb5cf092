/*
 * Kinds of calendar entry: activity, travel time or location point.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum CalendarItemType
    {
        Activity,
        TravelTime,
        LocationPoint,
    }
}
