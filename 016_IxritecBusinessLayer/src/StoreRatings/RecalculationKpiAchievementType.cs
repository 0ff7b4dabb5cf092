/*
 * Achievement recalculation: binary, gradual decline or defined levels.
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    public enum RecalculationKpiAchievementType
    {
        Binary,
        GraduallyDecline,
        DefineLevels
    }
}
