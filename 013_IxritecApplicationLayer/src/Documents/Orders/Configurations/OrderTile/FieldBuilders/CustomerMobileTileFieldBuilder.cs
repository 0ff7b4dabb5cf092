/*
 * Builds a text tile field named CustomerMobile from the mobile number of the order's customer,
 * which is loaded asynchronously from the order.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Customer Mobile Tile Field Builder
    internal class CustomerMobileTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.CustomerMobile;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            Customer customer = await order.GetCustomerAsync();

            // The order must return a customer, because Mobile is read from it without a null
            // check. The CustomerAddress builder passes the customer object itself instead.
            return new OrderTileTextField(OrderTileTextFieldName.CustomerMobile, customer.Mobile);
        }
        #endregion
    }
    #endregion
}
