/*
 * Exposes the order's creation timestamp as a date tile field named CreationDate.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Creation Date Tile Field Builder
    internal class CreationDateTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.CreationDate;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            // CreatedDate is a non-nullable DateTime read straight from the order. Nothing is
            // awaited, so the returned task is already complete once the field is built.
            DateTime dateTime = order.CreatedDate;

            return new OrderTileDateField(OrderTileDateFieldName.CreationDate, dateTime);
        }
        #endregion
    }
    #endregion
}
