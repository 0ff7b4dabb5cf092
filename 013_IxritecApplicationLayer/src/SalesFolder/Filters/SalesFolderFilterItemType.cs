/*
 * What a sales folder filter item holds: a category, a label node, or a full-text search.
 */
namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public enum SalesFolderFilterItemType
    {
        Category,
        LabelNode,
        FullTextSearch
    }
}
