/*
 * Approval state of a customer, with Draft as the zero default.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum CustomerApprovalStatus
    {
        Draft = 0,
        ApprovalNotNeeded = 1,
        AwaitingApproval = 2,
        Approved = 3,
        Rejected = 4,
    }
}
