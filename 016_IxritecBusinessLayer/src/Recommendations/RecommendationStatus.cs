/*
 * NotAddressed is 0 + 1 = 1 and Addressed is 2, so no status has value 0, and Addressed here is 2,
 * not 1 as in RecommendationFormRowAction.
 */
namespace Ixritec.BusinessLayer.Recommendations
{
    internal enum RecommendationStatus
    {
        NotAddressed = (int)RecommendationFormRowAction.Successful + 1,
        Addressed
    }
}
