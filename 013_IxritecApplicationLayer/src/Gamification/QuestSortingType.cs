/*
 * Ways to order a quest list; None applies no ordering.
 */
namespace Ixritec.ApplicationLayer.Gamification
{
    public enum QuestSortingType
    {
        HighestEarnedPointsFirst,
        NotStartedQuestsFirst,
        MandatoryThenOptionalThenRepetitive,
        None
    }
}
