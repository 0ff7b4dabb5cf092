/*
 * Shows the order's external id as a text tile field named ExternalId.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class External Id Tile Field Builder
    internal class ExternalIdTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.ExternalId;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            // The property value goes to the field unchanged, with no conversion. Nothing is
            // awaited, so the returned task is already complete.
            string encodedExternalId = order.ExternalId;

            return new OrderTileTextField(OrderTileTextFieldName.ExternalId, encodedExternalId);
        }
        #endregion
    }
    #endregion
}
