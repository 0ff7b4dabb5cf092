/*
 * How an achievement is expressed: as a percentage, which is value zero, or as an absolute amount.
 */
namespace Ixritec.ApplicationLayer.StoreRatings
{
    public enum AchievementType
    {
        Percentage,
        Absolute
    }
}
