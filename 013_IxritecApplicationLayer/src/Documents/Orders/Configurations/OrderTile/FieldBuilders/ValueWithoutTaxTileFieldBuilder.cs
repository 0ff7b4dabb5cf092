/*
 * Builds the value-without-tax tile field by putting the order's TotalValueWithoutVAT into a
 * decimal field named ValueWithoutTax. No label is passed, and the method awaits nothing, so its
 * task has already completed.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class ValueWithoutTaxTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.ValueWithoutTax;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var value = order.TotalValueWithoutVAT;
            return new OrderTileDecimalField(OrderTileDecimalFieldName.ValueWithoutTax, value);
        }
    }
}
