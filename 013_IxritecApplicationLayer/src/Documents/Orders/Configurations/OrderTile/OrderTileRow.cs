/*
 * Holds one order tile row as it was built for a single order: its row type, its row settings and
 * the fields that were produced for that order.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Settings;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile
{
    /// <summary>
    /// One row of an order tile with the fields left to show.
    /// </summary>
    public class OrderTileRow
    {
        internal OrderTileRow(OrderTileRowType type, OrderTileRowSettings settings, List<OrderTileFieldBase> fields)
        {
            Type = type;
            Settings = settings;
            Fields = fields;
        }

        public OrderTileRowType Type { get; }

        public OrderTileRowSettings Settings { get; }

        /// <summary>
        /// Exposes the constructor's list as read-only. No copy is made, so it is the same list
        /// that GetTileRowAsync filled.
        /// </summary>
        public IReadOnlyList<OrderTileFieldBase> Fields { get; }
    }
}
