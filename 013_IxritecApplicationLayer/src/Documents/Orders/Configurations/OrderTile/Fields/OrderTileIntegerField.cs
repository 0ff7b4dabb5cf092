/*
 * Tile field for a nullable integer, identified by Name, with an optional label. A null value
 * makes it empty, while zero is a value and still shows.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileIntegerField : OrderTileFieldBase
    {
        public OrderTileIntegerField(OrderTileIntegerFieldName name, int? value, String label = null)
            : base(OrderTileFieldType.Integer, label)
        {
            Name = name;
            Value = value;
        }

        public OrderTileIntegerFieldName Name { get; }

        public int? Value { get; }

        public override bool IsEmpty => !Value.HasValue;
    }
}
