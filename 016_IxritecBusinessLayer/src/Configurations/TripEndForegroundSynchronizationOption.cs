/*
 * Foreground sync when a trip ends, where Remind is an alias of Proposed, value 1.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum TripEndForegroundSynchronizationOption
    {
        Disabled = 0,
        Proposed = 1,
        Forced = 2,
        Remind = Proposed,
        Regular = 3,
    }
}
