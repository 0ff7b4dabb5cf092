/*
 * Widths of an order product list item as fractions of the screen.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderListItem
{
    public enum OrderProductListItemWidth
    {
        ThirdOfScreen,
        HalfOfScreen,
        TwoThirdsOfScreen
    }
}
