/*
 * Supplies display labels for order item fields: quantity, delivery date, absolute price,
 * inventory quantity and percentage discount.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    public interface IOrderItemFieldLabelFormatter
    {
        string GetQuantityLabel();

        string GetDeliveryDateLabel();

        string GetAbsolutePriceLabel();

        string GetInventoryQuantityLabel();

        string GetPercentageDiscountLabel();
    }
}
