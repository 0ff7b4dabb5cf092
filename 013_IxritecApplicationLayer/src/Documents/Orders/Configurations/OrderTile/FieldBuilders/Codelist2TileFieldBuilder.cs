#region Using Directives
using System;

using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class Codelist 2 Tile Field Builder
    /// <summary>
    /// Builds the tile field for code list 2, pairing the selected item with the label to show
    /// beside it.
    /// </summary>
    internal class Codelist2TileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.Codelist2;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            // The value and the label are read one after the other; the field is built only once
            // both have completed.
            CodelistItem codelistItemValue = await order.GetCodelist2ValueAsync();

            string label = await order.GetCodelist2LabelAsync();

            // The field name ties the item to code list 2.
            return new OrderTileCodelistItemField(OrderTileCodelistItemFieldName.Codelist2, codelistItemValue, label);
        }
        #endregion
    }
    #endregion
}
