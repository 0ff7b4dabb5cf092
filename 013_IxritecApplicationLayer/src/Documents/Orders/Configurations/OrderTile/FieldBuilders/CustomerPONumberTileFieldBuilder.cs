/*
 * Puts the order's PO number into a text tile field named CustomerPONumber.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Customer PO Number Tile Field Builder
    internal class CustomerPONumberTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.CustomerPONumber;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            // The number comes from the OrderPONumber property as a plain read with no await, so
            // the returned task is already complete. Null or empty numbers are passed through
            // unchanged.
            string orderPONumber = order.OrderPONumber;

            return new OrderTileTextField(OrderTileTextFieldName.CustomerPONumber, orderPONumber);
        }
        #endregion
    }
    #endregion
}
