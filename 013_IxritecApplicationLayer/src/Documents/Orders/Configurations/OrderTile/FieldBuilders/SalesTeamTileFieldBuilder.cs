/*
 * Builds the sales-team tile field by awaiting the order's sales team members and passing them to
 * the field unchanged. The field takes no name argument, and fieldIdParameter is ignored.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class SalesTeamTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.SalesTeam;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var members = await order.GetSalesTeamAsync();
            return new OrderTileSalesTeamField(members);
        }
    }
}
