/*
 * Builds the order-type tile field from the order's asynchronously fetched type, passing its Type
 * codelist item into a codelist field named OrderType. When the order has no type, the field gets
 * a null item instead of the builder throwing.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class OrderTypeTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.OrderType;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var orderType = await order.GetTypeAsync();
            CodelistItem type = null;
            if (orderType != null)
            {
                type = orderType.Type;
            }
            return new OrderTileCodelistItemField(OrderTileCodelistItemFieldName.OrderType, type);
        }
    }
}
