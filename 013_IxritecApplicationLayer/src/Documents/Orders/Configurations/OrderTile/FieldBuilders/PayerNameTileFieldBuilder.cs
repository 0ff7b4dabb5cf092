/*
 * Builds the payer-name tile field by awaiting the order's payer and passing that customer object
 * whole, with no null check, into a customer-info field named PayerName. fieldIdParameter is
 * ignored.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class PayerNameTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.Payer;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var customer = await order.GetPayerAsync();
            return new OrderTileCustomerInfoField(OrderTileCustomerInfoFieldName.PayerName, customer);
        }
    }
}
