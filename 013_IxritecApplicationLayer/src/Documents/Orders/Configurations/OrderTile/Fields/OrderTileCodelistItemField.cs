/*
 * Tile field for a selected code list item, named by the code list it comes from. The label is
 * optional, and a null item makes the field empty.
 */
using System;
using Ixritec.ApplicationLayer.Codelists;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileCodelistItemField : OrderTileFieldBase
    {
        public OrderTileCodelistItemField(OrderTileCodelistItemFieldName name, CodelistItem value, String label = null)
            : base(OrderTileFieldType.CodelistItem, label)
        {
            Name = name;
            Value = value;
        }

        public OrderTileCodelistItemFieldName Name { get; }

        public CodelistItem Value { get; }

        public override bool IsEmpty => Value == null;
    }
}
