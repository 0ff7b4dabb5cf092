/*
 * Loading and size states of a travel time entry.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum TravelTimeStatus
    {
        NoLoaded,
        ErrorLoaded,
        IsNotLargeEnough,
        IsOk,
    }
}
