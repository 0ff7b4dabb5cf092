/*
 * Internal filter kinds for the sales folder document list: three search-text variants, then
 * category and label node.
 */
namespace Ixritec.ApplicationLayer.SalesFolder
{
    enum SalesFolderDocumentListFilterType
    {
        SearchText,
        SearchTextDocument,
        SearchTextLabelNode,

        Category,
        LabelNode
    }
}
