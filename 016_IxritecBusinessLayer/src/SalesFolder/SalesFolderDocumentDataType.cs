/*
 * A sales folder document is stored as a file or as a web link.
 */
namespace Ixritec.BusinessLayer.SalesFolder
{
    public enum SalesFolderDocumentDataType
    {
        File,
        WebLink
    }
}
