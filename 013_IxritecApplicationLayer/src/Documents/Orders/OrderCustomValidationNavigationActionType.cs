namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Values are explicit and match the numbers in their summaries.
    /// </summary>
    public enum OrderCustomValidationNavigationActionType
    {
        /// <summary>
        /// None (0).
        /// </summary>
        None = 0,

        /// <summary>
        /// Order header (1).
        /// </summary>
        OrderHeader = 1,

        /// <summary>
        /// Order rows (2).
        /// </summary>
        OrderRows = 2
    }
}
