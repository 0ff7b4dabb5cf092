/*
 * Shows the order's delivery remark as a text tile field named DeliveryNote.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Delivery Note Tile Field Builder
    internal class DeliveryNoteTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.DeliveryNote;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            // The tile field is named DeliveryNote while the source property is DeliveryRemark.
            // The value is read synchronously and passed on unchanged, null included.
            string deliveryRemark = order.DeliveryRemark;

            return new OrderTileTextField(OrderTileTextFieldName.DeliveryNote, deliveryRemark);
        }
        #endregion
    }
    #endregion
}
