/*
 * Builds a date tile field named DeliveryDate from the order's delivery date, which is loaded
 * asynchronously from the order.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Delivery Date Tile Field Builder
    internal class DeliveryDateTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.DeliveryDate;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            // The date is nullable, and a null is handed to the date field as is. This differs
            // from the creation date, which is always a DateTime value.
            DateTime? deliveryDate = await order.GetDeliveryDateAsync();

            return new OrderTileDateField(OrderTileDateFieldName.DeliveryDate, deliveryDate);
        }
        #endregion
    }
    #endregion
}
