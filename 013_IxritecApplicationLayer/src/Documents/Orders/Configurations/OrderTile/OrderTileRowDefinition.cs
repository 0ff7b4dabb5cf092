/*
 * Turns one configured tile row into an OrderTileRow for a given order. GetTileRowAsync asks each
 * field definition in turn for its field, passing the order and the contexts already known. It
 * keeps the fields that come back. The row type and settings are handed to every row built from
 * this definition unchanged, so those rows share one settings object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Settings;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile
{
    internal class OrderTileRowDefinition
    {
        private readonly List<OrderTileFieldDefinition> _fieldDefinitions;
        private readonly OrderTileRowSettings _settings;
        private readonly OrderTileRowType _rowType;

        public OrderTileRowDefinition(List<OrderTileFieldDefinition> fieldDefinitions, OrderTileRowSettings settings, OrderTileRowType rowType)
        {
            _fieldDefinitions = fieldDefinitions;
            _settings = settings;
            _rowType = rowType;
        }

        /// <summary>
        /// Fields are built one after another in the configured order; hidden ones are left out.
        /// </summary>
        public async Task<OrderTileRow> GetTileRowAsync(IOrderCommonData order, List<FinalOrderKnownContext> knownContexts)
        {
            var fields = new List<OrderTileFieldBase>();
            foreach (var fieldDefinition in _fieldDefinitions)
            {
                // Each field is awaited before the next one starts, so the fields are built one at
                // a time and the resulting list follows the definition list.
                var field = await fieldDefinition.GetFieldAsync(order, knownContexts);
                // When every field is hidden, the result is still a row, with an empty field list.
                if (field != null)
                {
                    fields.Add(field);
                }
            }

            return new OrderTileRow(_rowType, _settings, fields);
        }
    }
}
