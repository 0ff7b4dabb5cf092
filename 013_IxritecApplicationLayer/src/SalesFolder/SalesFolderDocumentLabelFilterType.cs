/*
 * How sales folder document labels are offered for filtering: as a flat list or as a hierarchy.
 */
namespace Ixritec.ApplicationLayer.SalesFolder
{
    public enum SalesFolderDocumentLabelFilterType
    {
        List,
        Hierarchy
    }
}
