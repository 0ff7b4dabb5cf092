namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileStatusField : OrderTileFieldBase
    {
        public OrderTileStatusField(OrderStatus value, bool isFinalOrder)
            : base(OrderTileFieldType.OrderStatus, null)
        {
            Value = value;
            IsFinalOrder = isFinalOrder;
        }

        public OrderStatus Value { get; }

        /// <summary>
        /// A draft and a final order show the same status differently.
        /// </summary>
        public bool IsFinalOrder { get; }

        public override bool IsEmpty => false;
    }
}
