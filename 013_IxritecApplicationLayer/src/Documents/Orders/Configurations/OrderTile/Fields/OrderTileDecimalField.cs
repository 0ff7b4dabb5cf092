/*
 * Tile field for a nullable decimal, identified by Name, with an optional label. A null value
 * makes it empty, while zero is a value and still shows.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileDecimalField : OrderTileFieldBase
    {
        public OrderTileDecimalField(OrderTileDecimalFieldName name, decimal? value, String label = null)
            : base(OrderTileFieldType.Decimal, label)
        {
            Name = name;
            Value = value;
        }

        public OrderTileDecimalFieldName Name { get; }

        public decimal? Value { get; }

        public override bool IsEmpty => !Value.HasValue;
    }
}
