namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    /// <summary>
    /// Stands where the configured value does not exist on the order, e.g. a custom question the
    /// order has no answer row for.
    /// </summary>
    public class OrderTileUnknownField : OrderTileFieldBase
    {
        public OrderTileUnknownField(OrderTileUnknownFieldName name)
            : base(OrderTileFieldType.Unknown, null)
        {
            Name = name;
        }

        public OrderTileUnknownFieldName Name { get; }

        public override bool IsEmpty => true;
    }
}
