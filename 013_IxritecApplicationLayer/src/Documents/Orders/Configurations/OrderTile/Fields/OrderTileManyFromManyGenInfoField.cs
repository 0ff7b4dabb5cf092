/*
 * Tile field for a general information answer with several selected options. It is empty both when
 * the list is null and when it holds no options, so either case can be hidden.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.GeneralInfo;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileManyFromManyGenInfoField : OrderTileFieldBase
    {
        public OrderTileManyFromManyGenInfoField(List<GenInfoAnswerOption> value, String label)
            : base(OrderTileFieldType.ManyFromManyGenInfo, label)
        {
            Value = value;
        }

        public List<GenInfoAnswerOption> Value { get; }

        public override bool IsEmpty => Value == null || Value.Count == 0;
    }
}
