/*
 * Turns the commitment attached to an order into a decimal tile field named CommitmentAmount that
 * holds the commitment's amount, or no value when the order has no commitment.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Commitment Amount Tile Field Builder
    internal class CommitmentAmountTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.CommitmentAmount;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            Commitment commitment = await order.GetCommitmentAsync();
            // Starts as null so that an order without a commitment still yields a field, just with
            // an empty amount, instead of failing on the null commitment.
            decimal? amount = default(decimal?);

            if (commitment != null)
            {
                amount = commitment.Amount;
            }

            return new OrderTileDecimalField(OrderTileDecimalFieldName.CommitmentAmount, amount);
        }
        #endregion
    }
    #endregion
}
