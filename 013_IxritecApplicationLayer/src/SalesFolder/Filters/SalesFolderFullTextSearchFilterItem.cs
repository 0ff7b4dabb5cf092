/*
 * Lists the three kinds of full-text search result items and the abstract base that reports its
 * kind.
 */
namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public enum SalesFolderFullTextSearchFilterItemType
    {
        Category,
        LabelNode,
        Document
    }

    public abstract class SalesFolderFullTextSearchFilterItem
    {
        public abstract SalesFolderFullTextSearchFilterItemType Type { get; }
    }
}
