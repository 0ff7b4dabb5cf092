/*
 * Processing progress of a customer approval: created, partly processed or processed.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum CustomerApprovalProcessingStatus
    {
        Created = 0,
        PartlyProcessed = 1,
        Processed = 2,
    }
}
