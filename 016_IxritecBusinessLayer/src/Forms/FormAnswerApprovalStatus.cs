/*
 * Form answer approval state; NotDetermined is 0 and therefore the default.
 */
namespace Ixritec.BusinessLayer.Forms
{
    public enum FormAnswerApprovalStatus
    {
        NotDetermined,
        WaitingForApproval,
        Approved,
        Rejected,
        NotApplicable,
    }
}
