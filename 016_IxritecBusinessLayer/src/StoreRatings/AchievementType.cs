/*
 * Achievement is measured as a percentage (0) or as an absolute value (1).
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    public enum AchievementType
    {
        Percentage,
        Absolute
    }
}
