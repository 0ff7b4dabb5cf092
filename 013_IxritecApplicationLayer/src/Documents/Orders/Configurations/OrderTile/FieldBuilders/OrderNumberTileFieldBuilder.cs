/*
 * Builds the order-number tile field by putting the order's OrderNumber into a text field named
 * OrderNumber. It awaits nothing and ignores fieldIdParameter, so the returned task has already
 * completed.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class OrderNumberTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.OrderNumber;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var value = order.OrderNumber;
            return new OrderTileTextField(OrderTileTextFieldName.OrderNumber, value);
        }
    }
}
