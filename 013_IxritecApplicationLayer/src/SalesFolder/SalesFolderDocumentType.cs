/*
 * Sales folder document kinds: the zero default is an ordinary sales folder document, and the
 * other is training.
 */
namespace Ixritec.ApplicationLayer.SalesFolder
{
    public enum SalesFolderDocumentType
    {       
        SalesFolderDocument = 0,       
        TrainingDocument       
    }
}
