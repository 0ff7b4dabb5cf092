/*
 * Builds the reserved decimal tile field by pairing the order's DecimalField value with the label
 * that GetDecimalFieldLabelAsync returns. The value is read first, and only the label fetch is
 * awaited.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class ReservedDecimalTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.ReservedDecimal;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var value = order.DecimalField;
            var label = await order.GetDecimalFieldLabelAsync();
            return new OrderTileDecimalField(OrderTileDecimalFieldName.ReservedDecimal, value, label);
        }
    }
}
