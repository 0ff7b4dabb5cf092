/*
 * Options for sync reminders around trips: disabled, remind, forced, and forced successful.
 */
namespace Ixritec.ApplicationLayer.WorkingDay
{
    public enum TripSyncReminderOption
    {
        Disabled,
        Remind,
        Forced,
        ForcedSuccessful
    }
}
