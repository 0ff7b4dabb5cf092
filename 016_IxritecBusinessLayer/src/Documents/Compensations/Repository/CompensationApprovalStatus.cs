/*
 * Compensation approval state; NotDetermined is 0 and therefore the default value.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    public enum CompensationApprovalStatus
    {
        NotDetermined,
        WaitingForApproval,
        Approved,
        Rejected,
        NotApplicable,
    }
}
