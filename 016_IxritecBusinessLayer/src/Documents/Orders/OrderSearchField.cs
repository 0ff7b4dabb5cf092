/*
 * Fields an order search can match, from order id to ordered product id.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum OrderSearchField
    {
        Id,
        PONumber,
        WholesalerName,
        OrderProductName,
        OrderedProductLongName,
        OrderedProductId,
    }
}
