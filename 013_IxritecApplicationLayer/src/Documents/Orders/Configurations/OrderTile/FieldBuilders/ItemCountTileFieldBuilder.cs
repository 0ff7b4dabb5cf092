/*
 * Shows how many items the order has as an integer tile field named ItemCount.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Item Count Tile Field Builder
    internal class ItemCountTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.ItemCount;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            // The count is awaited from the order, not computed here, so an order whose count
            // comes back as 0 still gets a field holding 0.
            int orderItemCount = await order.GetOrderItemsCountAsync();

            return new OrderTileIntegerField(OrderTileIntegerFieldName.ItemCount, orderItemCount);
        }
        #endregion
    }
    #endregion
}
