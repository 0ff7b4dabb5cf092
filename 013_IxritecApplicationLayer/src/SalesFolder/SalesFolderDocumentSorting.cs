/*
 * Sort orders for sales folder documents. Each member fixes both the key and the direction, so
 * size is the only key offered both ascending and descending.
 */
namespace Ixritec.ApplicationLayer.SalesFolder
{
    public enum SalesFolderDocumentSorting
    {                      
        DocumentNameAscending,
        DocumentSizeAscending,
        DocumentSizeDescending,
        DocumentLastChangeDescending,
        DocumentValidTillChangeAscending
    }
}
