/*
 * Tile field for a nullable date, identified by Name, with an optional label. A null date makes
 * the field empty, so a hide-if-empty setting drops it.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileDateField : OrderTileFieldBase
    {
        public OrderTileDateField(OrderTileDateFieldName name, DateTime? value, String label = null)
            : base(OrderTileFieldType.Date, label)
        {
            Name = name;
            Value = value;
        }

        public OrderTileDateFieldName Name { get; }

        public DateTime? Value { get; }

        public override bool IsEmpty => !Value.HasValue;
    }
}
