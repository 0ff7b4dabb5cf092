/*
 * Builds the reserved text tile field by pairing the order's TextField value with the label that
 * GetTextFieldLabelAsync returns. The value is read first, and only the label fetch is awaited.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class ReservedTextTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.ReservedText;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            var value = order.TextField;
            var label = await order.GetTextFieldLabelAsync();
            return new OrderTileTextField(OrderTileTextFieldName.ReservedText, value, label);
        }
    }
}
