/*
 * Payment approval states, from NotDetermined as 0 to NoStatus as 5.
 */
namespace Ixritec.BusinessLayer.Payments
{
    public enum ApprovalPaymentStatus
    {
        NotDetermined,
        WaitingForApproval,
        Approved,
        Rejected,
        NotApplicable,
        NoStatus
    }
}
