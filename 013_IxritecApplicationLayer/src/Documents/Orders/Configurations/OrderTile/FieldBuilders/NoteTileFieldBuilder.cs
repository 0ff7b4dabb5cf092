/*
 * Builds the note tile field by reading the order's Note into a text field named Note. It awaits
 * nothing and ignores fieldIdParameter, so the returned task has already completed.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class NoteTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.Note;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var value = order.Note;
            return new OrderTileTextField(OrderTileTextFieldName.Note, value);
        }
    }
}
