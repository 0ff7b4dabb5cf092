namespace Ixritec.ApplicationLayer.Core.Fields
{
    /// <summary>
    /// Represents OrderItem field that can be set in various situations while adding or updating orderItems in the order.
    /// </summary>
    public enum OrderItemFieldType
    {
        /// <summary>
        /// The Reserved fields appear here split into integer and decimal forms.
        /// </summary>
        InventoryQuantity,
        DeliveryDate,
        PercentageDiscount,
        AbsolutePrice,
        ReservedInteger,
        ReservedDecimal,
        Quantity,
        OrderItemType
    }
}
