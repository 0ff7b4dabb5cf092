namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// How far an approver has worked through the changes.
    /// </summary>
    public enum CustomerApprovalProcessingStatus
    {
        /// <summary>
        /// Approver Processing is in inserted and zero changes were made.
        /// </summary>
        Created,

        /// <summary>
        /// Approver Processing is in updated and some changes were made.
        /// </summary>
        PartlyProcessed,

        /// <summary>
        /// All changes were made.
        /// </summary>
        Processed
    }
}
