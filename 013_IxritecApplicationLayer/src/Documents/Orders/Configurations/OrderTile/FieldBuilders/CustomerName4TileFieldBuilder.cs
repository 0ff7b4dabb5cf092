/*
 * Builds a text tile field named CustomerName4 from the Name4 value of the order's customer, which
 * is loaded asynchronously from the order.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Customer Name 4 Tile Field Builder
    internal class CustomerName4TileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.CustomerName4;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            Customer customer = await order.GetCustomerAsync();

            // The order must return a customer, because Name4 is read from it without a null
            // check. The value itself is passed to the field unchanged.
            return new OrderTileTextField(OrderTileTextFieldName.CustomerName4, customer.Name4);
        }
        #endregion
    }
    #endregion
}
