/*
 * Highlight state of a sales folder document: None is zero, followed by New and Updated.
 */
namespace Ixritec.ApplicationLayer.SalesFolder
{
    public enum SalesFolderDocumentHighlightingStatus
    {       
        None = 0,
        New,
        Updated       
    } 
}
