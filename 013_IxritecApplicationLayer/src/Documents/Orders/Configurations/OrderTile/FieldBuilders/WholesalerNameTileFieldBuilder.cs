/*
 * Builds the wholesaler-name tile field by awaiting the order's wholesaler and passing that
 * customer object whole, with no null check, into a customer-info field named WholesalerName.
 * fieldIdParameter is ignored.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class WholesalerNameTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.WholesalerName;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var customer = await order.GetWholesalerAsync();
            return new OrderTileCustomerInfoField(OrderTileCustomerInfoFieldName.WholesalerName, customer);
        }
    }
}
