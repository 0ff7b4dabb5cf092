/*
 * Fetches the order's customer and hands the whole customer object to a customer info field named
 * CustomerAddress, instead of a single address string.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Customer Address Tile Field Builder
    internal class CustomerAddressTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.CustomerAddress;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            // No customer property is picked out here: the field receives the customer exactly as
            // the order returns it, null included.
            Customer customer = await order.GetCustomerAsync();

            return new OrderTileCustomerInfoField(OrderTileCustomerInfoFieldName.CustomerAddress, customer);
        }
        #endregion
    }
    #endregion
}
