/*
 * Kinds of full-text search hit in the sales folder: a document or a label node.
 */
namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public enum SalesFolderFullTextSearchFilterItemType
    {
        Document,
        LabelNode
    }
}
