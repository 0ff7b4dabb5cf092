namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Approval lifecycle: Draft, then AwaitingApproval, ending in Approved or Rejected;
    /// ApprovalNotNeeded is also final. Only AwaitingApproval sends the item to the approver.
    /// </summary>
    public enum CustomerApprovalStatus
    {
        /// <summary>
        ///     Customer Approval is in state DRAFT.
        /// </summary>
        /// <remarks>
        ///     In that state, Customer Approval is not sent for Approval to Approver.
        /// </remarks>
        Draft,

        /// <summary>
        ///     Approval for Customer Approval is not needed (i.e., there is no Approver Form for Customer Approval)
        /// </summary>
        /// <remarks>It is final state.</remarks>
        ApprovalNotNeeded,

        /// <summary>
        ///     Customer Approval is waiting for Approver to approve/reject it.
        /// </summary>
        /// <remarks>
        ///     In that state, Customer Approval is sent for Approval.
        /// </remarks>
        AwaitingApproval,

        /// <summary>
        ///     Approver approved Customer Approval.
        /// </summary>
        /// <remarks>It is final state.</remarks>
        Approved,

        /// <summary>
        ///     Approver rejected Customer Approval.
        /// </summary>
        /// <remarks>It is final state.</remarks>
        Rejected
    }
}
