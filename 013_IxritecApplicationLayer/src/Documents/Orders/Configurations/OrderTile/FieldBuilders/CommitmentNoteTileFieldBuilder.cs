/*
 * Produces a text tile field named CommitmentNote that holds the note of the order's commitment.
 */
#region Using Directives
using System;

using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Commitment Note Tile Field Builder
    internal class CommitmentNoteTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.CommitmentNote;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            Commitment commitment = await order.GetCommitmentAsync();
            // Null by default, so an order without a commitment gets a text field with no note
            // rather than an exception. When there is a commitment, its Note property is passed on
            // unchanged.
            string note = null;

            if (commitment != null)
            {
                note = commitment.Note;
            }

            return new OrderTileTextField(OrderTileTextFieldName.CommitmentNote, note);
        }
        #endregion
    }
    #endregion
}
