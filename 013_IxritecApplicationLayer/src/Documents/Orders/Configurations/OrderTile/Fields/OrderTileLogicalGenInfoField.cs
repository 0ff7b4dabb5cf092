/*
 * Tile field for a yes/no general information answer, captioned by the given label. A null answer
 * counts as empty, while false is a value and shows.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileLogicalGenInfoField : OrderTileFieldBase
    {
        public OrderTileLogicalGenInfoField(bool? value, String label)
            : base(OrderTileFieldType.LogicalGenInfo, label)
        {
            Value = value;
        }

        public bool? Value { get; }

        public override bool IsEmpty => !Value.HasValue;
    }
}
