/*
 * Activity lifecycle states numbered 1 to 7, with no zero.
 */
namespace Ixritec.BusinessLayer.Activities
{
    public enum ActivityStatus
    {
        Scheduled = 1,
        Confirmed = 2,
        Opened = 3,
        InProgress = 4,
        Cancelled = 5,
        Closed = 6,
        Paused = 7,
    }
}
