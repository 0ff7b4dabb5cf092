/*
 * Builds the reserved integer tile field by pairing the order's IntegerField value with the label
 * that GetIntegerFieldLabelAsync returns. The value is read first, and only the label fetch is
 * awaited.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class ReservedIntegerTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.ReservedInteger;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var value = order.IntegerField;
            var label = await order.GetIntegerFieldLabelAsync();
            return new OrderTileIntegerField(OrderTileIntegerFieldName.ReservedInteger, value, label);
        }
    }
}
