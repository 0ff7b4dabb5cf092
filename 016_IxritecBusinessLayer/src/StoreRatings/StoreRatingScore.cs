/*
 * Which score applies: the lowest, the highest, or by sales team sequence.
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    public enum StoreRatingScore
    {
        Lowest,
        Highest,
        SalesTeamSequence
    }
}
