/*
 * Sets when an activity step validity reminder shows; each day member's value equals its day
 * count, and Off and ShowAlways are aliases.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum ActivityStepValidityReminderType
    {
        Disabled = 0,
        SevenDaysBefore = 7,
        FourteenDaysBefore = 14,
        TwentyOneDaysBefore = 21,
        TwentyEightDaysBefore = 28,
        ThirtyOneDaysBefore = 31,
        Always = 100,
        Off = Disabled,
        ShowAlways = Always,
    }
}
