/*
 * Update state of sales folder documents: NotUpdating as zero, then updating and two waiting
 * states.
 */
namespace Ixritec.ApplicationLayer.SalesFolder
{
    public enum SalesFolderDocumentUpdateStatus
    {
        NotUpdating = 0,
        Updating,
        WaitingForUpdate,
        WaitingForCancel
    }
}
