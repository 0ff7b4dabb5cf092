/*
 * Produces the budget tile field from the order's commitment, passing on the commitment's budget,
 * or null when the order has no commitment.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Commitment Budget Tile Field Builder
    internal class CommitmentBudgetTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.CommitmentBudget;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            Commitment commitment = await order.GetCommitmentAsync();
            // Defaults to null so the field is still created when no commitment exists. Unlike the
            // other builders here, this field is built from the budget alone, with no field name.
            Budget budget = null;

            if (commitment != null)
            {
                budget = commitment.Budget;
            }

            return new OrderTileBudgetField(budget);
        }
        #endregion
    }
    #endregion
}
