/*
 * Order fields a search can match: id, PO number, wholesaler name, and ordered product name or id.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum OrderSearchFieldName
    {
        Id,
        PONumber,
        WholesalerName,
        OrderedProductName,
        OrderedProductId
    }
}
