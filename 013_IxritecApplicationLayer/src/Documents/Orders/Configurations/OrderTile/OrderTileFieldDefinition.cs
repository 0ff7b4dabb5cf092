using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Settings;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile
{
    /// <summary>
    /// One configured field of a tile row: the producer of its value, the field id handed to the
    /// producer and the display settings.
    /// </summary>
    internal class OrderTileFieldDefinition
    {
        private readonly OrderTileFieldBuilderBase _fieldBuilder;
        private readonly String _fieldId;
        private readonly OrderTileFieldSettings _settings;

        public OrderTileFieldDefinition(OrderTileFieldBuilderBase fieldBuilder, String fieldId, OrderTileFieldSettings settings)
        {
            _fieldBuilder = fieldBuilder;
            _fieldId = fieldId;
            _settings = settings;
        }

        /// <summary>
        /// Returns null when the producer gives no field, when the field is empty and hidden if
        /// empty, or when it shows a known part of the context and is hidden in context.
        /// </summary>
        public async Task<OrderTileFieldBase> GetFieldAsync(IOrderCommonData order, List<FinalOrderKnownContext> knownContexts)
        {
            var field = await _fieldBuilder.GetFieldAsync(_fieldId, order);
            if (field == null)
            {
                return null;
            }

            if (_settings.HideIfEmpty && field.IsEmpty)
            {
                return null;
            }

            if (_settings.HideInContext && field.Context.HasValue && knownContexts.Contains(field.Context.Value))
            {
                return null;
            }

            field.Settings = _settings;
            return field;
        }
    }
}
