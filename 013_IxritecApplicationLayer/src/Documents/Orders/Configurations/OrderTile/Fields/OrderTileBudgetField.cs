/*
 * Tile field that holds an order's budget. It has no caption because its label is null, and it is
 * empty when no budget is set.
 */
using Ixritec.ApplicationLayer.Budgets;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileBudgetField : OrderTileFieldBase
    {
        public OrderTileBudgetField(Budget value)
            : base(OrderTileFieldType.Budget, null)
        {
            Value = value;
        }

        public Budget Value { get; }

        public override bool IsEmpty => Value == null;
    }
}
