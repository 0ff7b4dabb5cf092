/*
 * Kinds of item in a full-text sales folder search filter: text, document or label.
 */
namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public enum OcbSalesFolderFullTextSearchFilterItemType
    {
        Text,
        Document,
        Label
    }
}
