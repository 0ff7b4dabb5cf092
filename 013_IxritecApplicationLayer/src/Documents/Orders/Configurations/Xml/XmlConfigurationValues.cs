/*
 * Holds the fixed texts that stand for order item field kinds, such as Quantity, DeliveryDate or
 * PercentageDiscount, as opposed to the location strings in XmlConfigurationPaths; each text is a
 * constant compiled into its callers.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
    class XmlConfigurationValues
    {
        internal const string OrderItemFieldQuantityValue = "Quantity";

        internal const string OrderItemFieldInventoryQuantityValue = "InventoryQuantity";

        internal const string OrderItemFieldDeliveryDateValue = "DeliveryDate";

        internal const string OrderItemFieldPercentageDiscountValue = "PercentageDiscount";

        internal const string OrderItemFieldAbsolutePriceValue = "AbsolutePrice";

        internal const string OrderItemFieldReservedIntegerValue = "ReservedInteger";

        internal const string OrderItemFieldReservedDecimalValue = "ReservedDecimal";

        internal const string OrderItemFieldTypeValue = "OrderItemType";
    }
}
