/*
 * Sections that can appear in an activity's end summary.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum ActivityEndSummarySectionType
    {
        ActivityNote,
        NextActivity,
        StoreRatingChange,
        NoOrderReason,
        Statistics,
        MyGames,
    }
}
