/*
 * Trip lifecycle states: not started, running and finished.
 */
namespace Ixritec.ApplicationLayer.WorkingDay
{
    public enum TripStatus
    {
        NotStarted,
        Running,
        Finished
    }
}
