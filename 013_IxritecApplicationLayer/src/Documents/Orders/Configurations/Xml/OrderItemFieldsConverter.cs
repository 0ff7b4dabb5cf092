/*
 * Translates between the strings used for order item fields in the XML configuration and the
 * OrderItemFieldType enumeration. StringToOrderItemFieldType is used when reading and returns null
 * for text it does not know, so the caller decides whether to reject or skip the entry.
 * OrderItemFieldTypeToString is used when writing. Both directions use the same
 * XmlConfigurationValues constants, so each of the eight enumeration values listed in the switches
 * writes a string that reads back as the same value.
 */
using Ixritec.ApplicationLayer.Core.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
    /// <summary>
    /// Maps the order item field names of the XML configuration to OrderItemFieldType and back.
    /// </summary>
    internal static class OrderItemFieldsConverter
    {
        /// <summary>
        /// Matching is exact; an unknown name gives null.
        /// </summary>
        internal static OrderItemFieldType? StringToOrderItemFieldType(string value)
        {
            // A null value matches none of the constant cases and falls through to the null
            // return.
            switch (value)
            {
                case XmlConfigurationValues.OrderItemFieldQuantityValue:
                    return OrderItemFieldType.Quantity;
                case XmlConfigurationValues.OrderItemFieldInventoryQuantityValue:
                    return OrderItemFieldType.InventoryQuantity;
                case XmlConfigurationValues.OrderItemFieldDeliveryDateValue:
                    return OrderItemFieldType.DeliveryDate;
                case XmlConfigurationValues.OrderItemFieldPercentageDiscountValue:
                    return OrderItemFieldType.PercentageDiscount;
                case XmlConfigurationValues.OrderItemFieldAbsolutePriceValue:
                    return OrderItemFieldType.AbsolutePrice;
                case XmlConfigurationValues.OrderItemFieldReservedIntegerValue:
                    return OrderItemFieldType.ReservedInteger;
                case XmlConfigurationValues.OrderItemFieldReservedDecimalValue:
                    return OrderItemFieldType.ReservedDecimal;
                case XmlConfigurationValues.OrderItemFieldTypeValue:
                    return OrderItemFieldType.OrderItemType;
            }

            return null;
        }

        /// <summary>
        /// Inverse of StringToOrderItemFieldType for the types listed in its switch.
        /// </summary>
        internal static string OrderItemFieldTypeToString(OrderItemFieldType value)
        {
            switch (value)
            {
                case OrderItemFieldType.Quantity:
                    return XmlConfigurationValues.OrderItemFieldQuantityValue;
                case OrderItemFieldType.InventoryQuantity:
                    return XmlConfigurationValues.OrderItemFieldInventoryQuantityValue;
                case OrderItemFieldType.DeliveryDate:
                    return XmlConfigurationValues.OrderItemFieldDeliveryDateValue;
                case OrderItemFieldType.PercentageDiscount:
                    return XmlConfigurationValues.OrderItemFieldPercentageDiscountValue;
                case OrderItemFieldType.AbsolutePrice:
                    return XmlConfigurationValues.OrderItemFieldAbsolutePriceValue;
                case OrderItemFieldType.ReservedInteger:
                    return XmlConfigurationValues.OrderItemFieldReservedIntegerValue;
                case OrderItemFieldType.ReservedDecimal:
                    return XmlConfigurationValues.OrderItemFieldReservedDecimalValue;
                // OrderItemType and any enumeration value not named above all write
                // OrderItemFieldTypeValue, and that string reads back as OrderItemType.
                default:
                    return XmlConfigurationValues.OrderItemFieldTypeValue;
            }
        }
    }
}
