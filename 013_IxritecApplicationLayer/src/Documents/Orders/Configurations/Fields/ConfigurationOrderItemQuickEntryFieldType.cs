/*
 * Names the item field types offered for quick entry. The static constructor creates eight item
 * field types and adds them to the PossibleInstances of
 * NamedInstance<ConfigurationOrderItemFieldType>. Instances returns just those eight, read from
 * this class's own fields, while Parse searches PossibleInstances by name rather than that array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    internal abstract class ConfigurationOrderItemQuickEntryFieldType : NamedInstance<ConfigurationOrderItemFieldType>
    {
        /// <summary>
        /// These are new objects, separate from the instances that ConfigurationOrderItemFieldType
        /// keeps in its own fields; they back Instances below.
        /// </summary>
        private static readonly QuantityOrderItemFieldType QuantityOrderItemFieldType;
        private static readonly ReservedIntegerOrderItemFieldType ReservedIntegerOrderItemFieldType;
        private static readonly ReservedDecimalOrderItemFieldType ReservedDecimalOrderItemFieldType;
        private static readonly InventoryQuantityOrderItemFieldType InventoryQuantityOrderItemFieldType;
        private static readonly AbsolutePriceOrderItemFieldType AbsolutePriceOrderItemFieldType;
        private static readonly DeliveryDateOrderItemFieldType DeliveryDateOrderItemFieldType;
        private static readonly PercentageManualDiscountOrderItemFieldType PercentageManualDiscountOrderItemFieldType;
        private static readonly OrderItemTypeOrderItemFieldType OrderItemTypeFieldType;

        #region Properties

        /// <summary>
        /// Builds a new array on each read, so callers cannot change the stored set. The order
        /// here, Quantity first and OrderItemType last, is the order callers see. Reading it runs
        /// the static constructor first, so no entry is null.
        /// </summary>
        internal static IEnumerable<ConfigurationOrderItemFieldType> Instances => new ConfigurationOrderItemFieldType[]
        {
            QuantityOrderItemFieldType,
            ReservedIntegerOrderItemFieldType,
            ReservedDecimalOrderItemFieldType,
            InventoryQuantityOrderItemFieldType,
            AbsolutePriceOrderItemFieldType,
            DeliveryDateOrderItemFieldType,
            PercentageManualDiscountOrderItemFieldType,
            OrderItemTypeFieldType
        };

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Runs once, before Instances or Parse is first used. The fields must be assigned here
        /// because Instances reads them directly.
        /// </summary>
        static ConfigurationOrderItemQuickEntryFieldType()
        {
            QuantityOrderItemFieldType = new QuantityOrderItemFieldType();
            PossibleInstances.Add(QuantityOrderItemFieldType);
            ReservedIntegerOrderItemFieldType = new ReservedIntegerOrderItemFieldType();
            PossibleInstances.Add(ReservedIntegerOrderItemFieldType);
            ReservedDecimalOrderItemFieldType = new ReservedDecimalOrderItemFieldType();
            PossibleInstances.Add(ReservedDecimalOrderItemFieldType);
            InventoryQuantityOrderItemFieldType = new InventoryQuantityOrderItemFieldType();
            PossibleInstances.Add(InventoryQuantityOrderItemFieldType);
            AbsolutePriceOrderItemFieldType = new AbsolutePriceOrderItemFieldType();
            PossibleInstances.Add(AbsolutePriceOrderItemFieldType);
            DeliveryDateOrderItemFieldType = new DeliveryDateOrderItemFieldType();
            PossibleInstances.Add(DeliveryDateOrderItemFieldType);
            PercentageManualDiscountOrderItemFieldType = new PercentageManualDiscountOrderItemFieldType();
            PossibleInstances.Add(PercentageManualDiscountOrderItemFieldType);
            OrderItemTypeFieldType = new OrderItemTypeOrderItemFieldType();
            PossibleInstances.Add(OrderItemTypeFieldType);
        }

        #endregion Constructors

        #region Constructors

        protected ConfigurationOrderItemQuickEntryFieldType(string name)
            : base(name)
        {
        }

        #endregion Constructors

        #region Static methods

        /// <summary>
        /// Matches names in PossibleInstances by ordinal comparison, ignoring case; returns null
        /// when no name matches.
        /// </summary>
        internal static ConfigurationOrderItemFieldType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion Static methods
    }
}
