/*
 * Tile field for a general information answer with one selected option, captioned by the label. A
 * null option makes the field empty.
 */
using System;
using Ixritec.ApplicationLayer.GeneralInfo;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileOneFromManyGenInfoField : OrderTileFieldBase
    {
        public OrderTileOneFromManyGenInfoField(GenInfoAnswerOption value, String label)
            : base(OrderTileFieldType.OneFromManyGenInfo, label)
        {
            Value = value;
        }

        public GenInfoAnswerOption Value { get; }

        public override bool IsEmpty => Value == null;
    }
}
