/*
 * Overall activity state of a trip, from none to all done.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum TripActivitiesStatus
    {
        None,
        NothingPlanned,
        InProgress,
        AllDone
    }
}
