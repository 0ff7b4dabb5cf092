/*
 * Sales folder document versus training document, valued 0 and 1.
 */
namespace Ixritec.BusinessLayer.SalesFolder
{
    public enum SalesFolderDocumentType
    {
        SalesFolderDocument,
        TrainingDocument
    }
}
