using System;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Settings;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    /// <summary>
    /// One value shown on an order tile. The subclass decides the kind of value; the label is the
    /// configured caption and may be null.
    /// </summary>
    public abstract class OrderTileFieldBase
    {
        protected OrderTileFieldBase(OrderTileFieldType type, String label)
        {
            Type = type;
            Label = label;
        }

        public OrderTileFieldType Type { get; }

        public String Label { get; }

        /// <summary>
        /// Set when the field is placed on a tile row.
        /// </summary>
        public OrderTileFieldSettings Settings { get; internal set; }

        public abstract bool IsEmpty { get; }

        /// <summary>
        /// The part of the context the field shows, or null; a field whose context is already known
        /// may be hidden.
        /// </summary>
        internal virtual FinalOrderKnownContext? Context => null;
    }
}
