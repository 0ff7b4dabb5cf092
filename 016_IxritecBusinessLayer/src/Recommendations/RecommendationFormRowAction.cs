/*
 * Row outcomes, with Successful as 0 and Addressed as 1.
 */
namespace Ixritec.BusinessLayer.Recommendations
{
    internal enum RecommendationFormRowAction
    {
        Successful,
        Addressed
    }
}
