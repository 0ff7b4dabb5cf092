/*
 * Reaction to starting a duplicate activity; four aliases map onto Disabled and ProhibitStarting,
 * which leaves four distinct values.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum StartDuplicateActivitiesOption
    {
        Disabled = 0,
        WarnButAllow = 1,
        ProhibitStarting = 2,
        NoCheck = Disabled,
        DoNothing = Disabled,
        ErrorMessage = ProhibitStarting,
        ShowError = ProhibitStarting,
        AddNameAndTimeToTheActivity = 3,
    }
}
