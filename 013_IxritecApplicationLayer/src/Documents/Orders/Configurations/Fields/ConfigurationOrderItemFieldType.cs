/*
 * Holds the registry of order-item configurable fields. The static constructor creates one
 * instance of each of 14 item field types and adds it to PossibleInstances, inherited from
 * NamedInstance; Instances exposes that collection and Parse searches it by name. Unlike the
 * order-level registry, there is no shared read-only rule. Each subclass implements three GetField
 * forms: one for read-only items, one for editable items with a read-only flag from the caller,
 * and an asynchronous one for product items. GetOrderValue lets subclasses read a value from
 * whichever business-layer order kind they are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields;
using Ixritec.BusinessLayer.Documents.Orders;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    using FinalOrder = Ixritec.BusinessLayer.Documents.Orders.FinalOrder;
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;
    using OrderTemplate = Ixritec.BusinessLayer.Documents.Orders.OrderTemplate;

    internal abstract class ConfigurationOrderItemFieldType : NamedInstance<ConfigurationOrderItemFieldType>
    {
        /// <summary>
        /// Single instances of each item field type; within this class only the static constructor
        /// reads them, and lookups use PossibleInstances.
        /// </summary>
        private static readonly QuantityOrderItemFieldType QuantityOrderItemFieldType;
        private static readonly OrderItemTypeOrderItemFieldType OrderItemTypeOrderItemFieldType;
        private static readonly PackageOrderItemFieldType PackageOrderItemFieldType;
        private static readonly Codelist1OrderItemFieldType Codelist1OrderItemFieldType;
        private static readonly Codelist2OrderItemFieldType Codelist2OrderItemFieldType;
        private static readonly Codelist3OrderItemFieldType Codelist3OrderItemFieldType;
        private static readonly Codelist4OrderItemFieldType Codelist4OrderItemFieldType;
        private static readonly Codelist5OrderItemFieldType Codelist5OrderItemFieldType;
        private static readonly Codelist6OrderItemFieldType Codelist6OrderItemFieldType;
        private static readonly ReservedTextOrderItemFieldType ReservedTextOrderItemFieldType;
        private static readonly ReservedIntegerOrderItemFieldType ReservedIntegerOrderItemFieldType;
        private static readonly ReservedDecimalOrderItemFieldType ReservedDecimalOrderItemFieldType;
        private static readonly NoteOrderItemFieldType NoteOrderItemFieldType;
        private static readonly GenInfoOrderItemFieldType GenInfoOrderItemFieldType;

        #region Properties

        /// <summary>
        /// Reading this runs the static constructor first, so all 14 types are present.
        /// </summary>
        internal static IEnumerable<ConfigurationOrderItemFieldType> Instances => PossibleInstances;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Runs once, before Instances or Parse is first used. It builds each type through its
        /// protected constructor and then registers it.
        /// </summary>
        static ConfigurationOrderItemFieldType()
        {
            QuantityOrderItemFieldType = new QuantityOrderItemFieldType();
            PossibleInstances.Add(QuantityOrderItemFieldType);
            OrderItemTypeOrderItemFieldType = new OrderItemTypeOrderItemFieldType();
            PossibleInstances.Add(OrderItemTypeOrderItemFieldType);
            PackageOrderItemFieldType = new PackageOrderItemFieldType();
            PossibleInstances.Add(PackageOrderItemFieldType);
            Codelist1OrderItemFieldType = new Codelist1OrderItemFieldType();
            PossibleInstances.Add(Codelist1OrderItemFieldType);
            Codelist2OrderItemFieldType = new Codelist2OrderItemFieldType();
            PossibleInstances.Add(Codelist2OrderItemFieldType);
            Codelist3OrderItemFieldType = new Codelist3OrderItemFieldType();
            PossibleInstances.Add(Codelist3OrderItemFieldType);
            Codelist4OrderItemFieldType = new Codelist4OrderItemFieldType();
            PossibleInstances.Add(Codelist4OrderItemFieldType);
            Codelist5OrderItemFieldType = new Codelist5OrderItemFieldType();
            PossibleInstances.Add(Codelist5OrderItemFieldType);
            Codelist6OrderItemFieldType = new Codelist6OrderItemFieldType();
            PossibleInstances.Add(Codelist6OrderItemFieldType);
            ReservedTextOrderItemFieldType = new ReservedTextOrderItemFieldType();
            PossibleInstances.Add(ReservedTextOrderItemFieldType);
            ReservedIntegerOrderItemFieldType = new ReservedIntegerOrderItemFieldType();
            PossibleInstances.Add(ReservedIntegerOrderItemFieldType);
            ReservedDecimalOrderItemFieldType = new ReservedDecimalOrderItemFieldType();
            PossibleInstances.Add(ReservedDecimalOrderItemFieldType);
            NoteOrderItemFieldType = new NoteOrderItemFieldType();
            PossibleInstances.Add(NoteOrderItemFieldType);
            GenInfoOrderItemFieldType = new GenInfoOrderItemFieldType();
            PossibleInstances.Add(GenInfoOrderItemFieldType);
        }

        /// <summary>
        /// Subclasses supply their fixed name here; it is the key Parse compares.
        /// </summary>
        protected ConfigurationOrderItemFieldType(string name)
            : base(name)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Overload resolution picks by the item's static type, so a caller holding a
        /// ReadOnlyOrderItem reaches this form. The EditableOrderItem form receives the readOnly
        /// flag and must decide itself, since this class has no shared IsReadOnlyField rule.
        /// </summary>
        public abstract FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem);
        public abstract FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly);

        /// <summary>
        /// Takes OrderProductItemBase and returns a Task, for fields whose construction is awaited;
        /// no read-only flag is passed.
        /// </summary>
        public abstract Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem);

        #endregion Methods

        #region Static methods

        /// <summary>
        /// Matches the registered name by ordinal comparison, ignoring case; returns null when no
        /// name matches.
        /// </summary>
        internal static ConfigurationOrderItemFieldType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Same dispatch as the order-level version: OrderDraft, then OrderTemplate, otherwise a
        /// cast to FinalOrder that throws InvalidCastException for any other kind. Only the chosen
        /// delegate is invoked.
        /// </summary>
        protected T GetOrderValue<T>(BusinessLayer.Documents.Orders.Order order, Func<OrderDraft, T> orderDraftAction,
            Func<OrderTemplate, T> orderTemplateAction, Func<FinalOrder, T> finalOrderAction)
        {
            return order is OrderDraft ? orderDraftAction((OrderDraft)order) : order is OrderTemplate ? orderTemplateAction((OrderTemplate)order) : finalOrderAction((FinalOrder)order);
        }

        #endregion Static methods
    }
}
