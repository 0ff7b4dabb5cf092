/*
 * Local state of a sales folder document, ordered NotExists as zero, Old as one and Fresh as two.
 */
namespace Ixritec.ApplicationLayer.SalesFolder
{
   public enum SalesFolderDocumentStatus
    {
        NotExists = 0,
        Old,
        Fresh
    }
}
