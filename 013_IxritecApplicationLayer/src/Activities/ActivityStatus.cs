/*
 * Activity lifecycle states; Scheduled is 1, so implicitly Closed is 6.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum ActivityStatus
    {
        Scheduled = 1,

        Confirmed,

        Opened,

        InProgress,

        Cancelled,

        Closed,
    }
}
