namespace Ixritec.ApplicationLayer.Statistics
{
    // za statistiko se potrebujejo vsi PaymentStatus
    public enum ApprovalPaymentStatusForStatistics
    {
        /// <summary>
        /// Zero value, so an unset status reads as created.
        /// </summary>
        Created,
        WaitingForApproval,
        Approved
    }
}
