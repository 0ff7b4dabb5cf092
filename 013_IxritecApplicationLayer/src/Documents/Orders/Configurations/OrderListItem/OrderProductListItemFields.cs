/*
 * Fields an order product list item can show: product name or product information.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderListItem
{
    public enum OrderProductListItemFields
    {
        ProductName,
        ProductInformation
    }
}
