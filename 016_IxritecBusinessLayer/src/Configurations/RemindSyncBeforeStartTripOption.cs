/*
 * Sync reminder before a trip starts, ranging from Disabled through hour-based thresholds to
 * forced variants.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum RemindSyncBeforeStartTripOption
    {
        Disabled = 0,
        Today = 1,
        OneHourFromLast = 2,
        TwoHoursFromLast = 3,
        ThreeHoursFromLast = 4,
        FourHoursFromLast = 5,
        FiveHoursFromLast = 6,
        SixHoursFromLast = 7,
        Forced = 8,
        ForcedSuccessful = 9,
        OncePerDay = Today,
        BeforeOneHour = OneHourFromLast,
        BeforeTwoHours = TwoHoursFromLast,
        BeforeThreeHours = ThreeHoursFromLast,
        BeforeFourHours = FourHoursFromLast,
        BeforeFiveHours = FiveHoursFromLast,
        BeforeSixHours = SixHoursFromLast,
        /// <summary>
        /// After12Hours takes the next free value, 10, because the OncePerDay and Before names only
        /// alias 1 to 7.
        /// </summary>
        After12Hours = 10,
    }
}
