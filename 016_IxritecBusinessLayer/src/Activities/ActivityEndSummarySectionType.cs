namespace Ixritec.BusinessLayer.Activities
{
    /// <summary>
    /// Enumeration of possible types of sections in Activity end summary
    /// </summary>
    public enum ActivityEndSummarySectionType
    {
        /// <summary>
        /// Activity note section
        /// </summary>
        ActivityNote = 0,

        /// <summary>
        /// Next activity section
        /// </summary>
        NextActivity = 1,

        /// <summary>
        /// Store rating section
        /// </summary>
        StoreRatingChange = 2,

        /// <summary>
        /// No order reason section
        /// </summary>
        NoOrderReason = 3,

        /// <summary>
        /// Statistics section
        /// </summary>
        Statistics = 4,

        /// <summary>
        /// My games section
        /// </summary>
        MyGames = 5
    }
}
