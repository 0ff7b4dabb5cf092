/*
 * Sales folder document content kinds: a stored file, which is value zero, or a web link.
 */
namespace Ixritec.ApplicationLayer.SalesFolder
{
    public enum SalesFolderDocumentDataType
    {
        File = 0,
        WebLink
    }
}
