/*
 * Tile field for the order's sales team, with no label. It is empty when there is no team, and it
 * always reports the SalesTeam context, so it can be hidden once the team is known.
 */
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileSalesTeamField : OrderTileFieldBase
    {
        public OrderTileSalesTeamField(SalesTeam value)
            : base(OrderTileFieldType.SalesTeam, null)
        {
            Value = value;
        }

        public SalesTeam Value { get; }

        public override bool IsEmpty => Value == null;

        internal override FinalOrderKnownContext? Context => FinalOrderKnownContext.SalesTeam;
    }
}
