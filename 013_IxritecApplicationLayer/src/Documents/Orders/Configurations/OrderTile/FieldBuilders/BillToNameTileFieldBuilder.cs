using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class BillToNameTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.BillTo;

        /// <summary>
        /// The bill-to customer is wrapped as a name field. A null bill-to is passed through and is
        /// not filtered out here.
        /// </summary>
        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            // The bill-to lookup is awaited on each call, so there is no caching between tiles.
            var customer = await order.GetBillToAsync();
            return new OrderTileCustomerInfoField(OrderTileCustomerInfoFieldName.BillToName, customer);
        }
    }
}
