/*
 * Order approval state, with the same members and values as the compensation and form answer
 * approval enums.
 */
namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    public enum OrderApprovalStatus
    {
        NotDetermined,
        WaitingForApproval,
        Approved,
        Rejected,
        NotApplicable,
    }
}
