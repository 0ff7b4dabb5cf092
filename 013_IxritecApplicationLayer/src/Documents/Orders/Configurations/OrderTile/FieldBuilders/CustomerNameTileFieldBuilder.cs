/*
 * Builds a text tile field named CustomerName from the Name value of the order's customer, which
 * is loaded asynchronously from the order.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Customer Name Tile Field Builder
    internal class CustomerNameTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.CustomerName;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            Customer customer = await order.GetCustomerAsync();

            // The order must return a customer, because Name is read from it without a null check.
            // The value itself is passed to the field unchanged.
            return new OrderTileTextField(OrderTileTextFieldName.CustomerName, customer.Name);
        }
        #endregion
    }
    #endregion
}
