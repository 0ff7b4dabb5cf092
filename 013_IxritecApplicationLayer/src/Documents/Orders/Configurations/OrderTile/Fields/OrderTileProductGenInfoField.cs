/*
 * Tile field for a general information answer that names a product, captioned by the label. A null
 * product counts as empty.
 */
using System;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileProductGenInfoField : OrderTileFieldBase
    {
        public OrderTileProductGenInfoField(Product value, String label)
            : base(OrderTileFieldType.ProductGenInfo, label)
        {
            Value = value;
        }

        public Product Value { get; }

        public override bool IsEmpty => Value == null;
    }
}
