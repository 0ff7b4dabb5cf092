/*
 * Contexts in which a form can be offered, from visits, day start and end, and contracts to POS
 * audits and issue tasks. Values run from 0 to 22 in declaration order, so inserting a member
 * renumbers every later one.
 */
namespace Ixritec.BusinessLayer.Forms
{
    public enum FormAvailableAt
    {
        Visit,
        OutsideVisit,
        DrivenByTask,
        ComplianceSurvey,
        Contract,
        CusModificationRequest,
        POSAuditProductMatch,
        POSAuditProductNewFound,
        POSAuditProductMissing,
        ProductServiceRequest,
        StartOfDay,
        EndOfDay,
        RecommendationFeedback,
        Vin,
        Delivery,
        TestDrive,
        Service,
        Peepho,
        IssueTask,
        IssueTaskClose,
        IssueTaskItem,
        IssueTaskItemClose,
        IssueDeliveryItemPrepared
    }
}
