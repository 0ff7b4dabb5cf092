/*
 * Builds the value-with-tax tile field by putting the order's TotalValue into a decimal field
 * named ValueWithTax. No label is passed, unlike the reserved decimal builder, and
 * fieldIdParameter is ignored.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class ValueWithTaxTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.ValueWithTax;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var value = order.TotalValue;
            return new OrderTileDecimalField(OrderTileDecimalFieldName.ValueWithTax, value);
        }
    }
}
