/*
 * Layouts for the sales folder document list: a plain list or a catalog.
 */
namespace Ixritec.ApplicationLayer.SalesFolder
{
    public enum SalesFolderDocumentListDisplayType
    {
        List,
        Catalog
    }
}
