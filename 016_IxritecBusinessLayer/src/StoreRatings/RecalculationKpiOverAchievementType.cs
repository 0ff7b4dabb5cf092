/*
 * Over-achievement handling: not allowed, gradual decline or defined levels; GraduallyDecline is 1
 * in both recalculation enums.
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    public enum RecalculationKpiOverAchievementType
    {
        NotAllowed,
        GraduallyDecline,
        DefineLevels
    }
}
