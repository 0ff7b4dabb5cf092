/*
 * Lifecycle statuses of a compensation, numbered 0 to 6 in the order declared.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public enum CompensationStatus
    {
        Created,
        WaitingForApproval,
        Approved,
        Rejected,
        Cancelled,
        Accepted,
        Delivered
    }
}
