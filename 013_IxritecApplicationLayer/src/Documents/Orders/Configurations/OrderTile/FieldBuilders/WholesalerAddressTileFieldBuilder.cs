/*
 * Builds the wholesaler-address tile field by awaiting the order's wholesaler and passing that
 * customer object whole into a customer-info field named WholesalerAddress. It fetches the
 * wholesaler with the same call as the wholesaler-name builder, and only the field name differs.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class WholesalerAddressTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.WholesalerAddress;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var wholesaler = await order.GetWholesalerAsync();
            return new OrderTileCustomerInfoField(OrderTileCustomerInfoFieldName.WholesalerAddress, wholesaler);
        }
    }
}
