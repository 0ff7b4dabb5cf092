/*
 * Holds the registry of order-level configurable fields and the shared rule for choosing between
 * the read-only and editable form of each. The static constructor creates one instance of each of
 * 26 concrete field types and adds it to the PossibleInstances collection inherited from
 * NamedInstance; Instances exposes that collection and Parse searches it by name. Callers look a
 * type up with Parse, then call GetField, which routes to the subclass's GetReadOnlyField or
 * GetEditableField. Subclasses override IsReadOnlyField when editability depends on more than the
 * order being an EditableOrderDraft. They use GetOrderValue to read a value from whichever
 * business-layer order kind they hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    using FinalOrder = Ixritec.BusinessLayer.Documents.Orders.FinalOrder;
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;
    using OrderTemplate = Ixritec.BusinessLayer.Documents.Orders.OrderTemplate;

    internal abstract class ConfigurationOrderFieldType : NamedInstance<ConfigurationOrderFieldType>
    {
        /// <summary>
        /// These static fields hold the single instance of each field type; lookups go through
        /// PossibleInstances, not these fields.
        /// </summary>
        private static readonly WholesalerOrderFieldType WholesalerOrderFieldType;
        private static readonly DeliveryDateOrderFieldType DeliveryDateOrderFieldType;
        private static readonly DeliveryRemarkOrderFieldType DeliveryRemarkOrderFieldType;
        private static readonly OrderTypeOrderFieldType OrderTypeOrderFieldType;
        private static readonly OrderNumberOrderFieldType OrderNumberOrderFieldType;
        private static readonly ExternalIdOrderFieldType ExternalIdOrderFieldType;
        private static readonly BillToOrderFieldType BillToOrderFieldType;
        private static readonly SoldToOrderFieldType SoldToOrderFieldType;
        private static readonly ShipToOrderFieldType ShipToOrderFieldType;
        private static readonly PayerOrderFieldType PayerOrderFieldType;
        private static readonly CustomerPONumberOrderFieldType CustomerPONumberOrderFieldType;
        private static readonly PaymentTermOrderFieldType PaymentTermOrderFieldType;
        private static readonly Codelist1OrderFieldType Codelist1OrderFieldType;
        private static readonly Codelist2OrderFieldType Codelist2OrderFieldType;
        private static readonly Codelist3OrderFieldType Codelist3OrderFieldType;
        private static readonly Codelist4OrderFieldType Codelist4OrderFieldType;
        private static readonly Codelist5OrderFieldType Codelist5OrderFieldType;
        private static readonly Codelist6OrderFieldType Codelist6OrderFieldType;
        private static readonly ReservedTextOrderFieldType ReservedTextOrderFieldType;
        private static readonly ReservedIntegerOrderFieldType ReservedIntegerOrderFieldType;
        private static readonly ReservedDecimalOrderFieldType ReservedDecimalOrderFieldType;
        private static readonly NoteOrderFieldType NoteOrderFieldType;
        private static readonly CommitmentBudgetOrderFieldType CommitmentBudgetOrderFieldType;
        private static readonly CommitmenAmountOrderFieldType CommitmenAmountOrderFieldType;
        private static readonly CommitmenNoteOrderFieldType CommitmenNoteOrderFieldType;
        private static readonly GenInfoOrderFieldType GenInfoOrderFieldType;

        #region Properties

        /// <summary>
        /// Exposes the registry itself; reading it runs the static constructor first, so every type
        /// is registered by then.
        /// </summary>
        internal static IEnumerable<ConfigurationOrderFieldType> Instances => PossibleInstances;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Runs once, before Instances or Parse is first used. Each type is built through its
        /// constructor, which passes its fixed name down to NamedInstance, and is then added to
        /// PossibleInstances.
        /// </summary>
        static ConfigurationOrderFieldType()
        {
            WholesalerOrderFieldType = new WholesalerOrderFieldType();
            PossibleInstances.Add(WholesalerOrderFieldType);
            DeliveryDateOrderFieldType = new DeliveryDateOrderFieldType();
            PossibleInstances.Add(DeliveryDateOrderFieldType);
            DeliveryRemarkOrderFieldType = new DeliveryRemarkOrderFieldType();
            PossibleInstances.Add(DeliveryRemarkOrderFieldType);
            OrderTypeOrderFieldType = new OrderTypeOrderFieldType();
            PossibleInstances.Add(OrderTypeOrderFieldType);
            OrderNumberOrderFieldType = new OrderNumberOrderFieldType();
            PossibleInstances.Add(OrderNumberOrderFieldType);
            ExternalIdOrderFieldType = new ExternalIdOrderFieldType();
            PossibleInstances.Add(ExternalIdOrderFieldType);
            BillToOrderFieldType = new BillToOrderFieldType();
            PossibleInstances.Add(BillToOrderFieldType);
            SoldToOrderFieldType = new SoldToOrderFieldType();
            PossibleInstances.Add(SoldToOrderFieldType);
            ShipToOrderFieldType = new ShipToOrderFieldType();
            PossibleInstances.Add(ShipToOrderFieldType);
            PayerOrderFieldType = new PayerOrderFieldType();
            PossibleInstances.Add(PayerOrderFieldType);
            CustomerPONumberOrderFieldType = new CustomerPONumberOrderFieldType();
            PossibleInstances.Add(CustomerPONumberOrderFieldType);
            PaymentTermOrderFieldType = new PaymentTermOrderFieldType();
            PossibleInstances.Add(PaymentTermOrderFieldType);
            Codelist1OrderFieldType = new Codelist1OrderFieldType();
            PossibleInstances.Add(Codelist1OrderFieldType);
            Codelist2OrderFieldType = new Codelist2OrderFieldType();
            PossibleInstances.Add(Codelist2OrderFieldType);
            Codelist3OrderFieldType = new Codelist3OrderFieldType();
            PossibleInstances.Add(Codelist3OrderFieldType);
            Codelist4OrderFieldType = new Codelist4OrderFieldType();
            PossibleInstances.Add(Codelist4OrderFieldType);
            Codelist5OrderFieldType = new Codelist5OrderFieldType();
            PossibleInstances.Add(Codelist5OrderFieldType);
            Codelist6OrderFieldType = new Codelist6OrderFieldType();
            PossibleInstances.Add(Codelist6OrderFieldType);
            ReservedTextOrderFieldType = new ReservedTextOrderFieldType();
            PossibleInstances.Add(ReservedTextOrderFieldType);
            ReservedIntegerOrderFieldType = new ReservedIntegerOrderFieldType();
            PossibleInstances.Add(ReservedIntegerOrderFieldType);
            ReservedDecimalOrderFieldType = new ReservedDecimalOrderFieldType();
            PossibleInstances.Add(ReservedDecimalOrderFieldType);
            NoteOrderFieldType = new NoteOrderFieldType();
            PossibleInstances.Add(NoteOrderFieldType);
            CommitmentBudgetOrderFieldType = new CommitmentBudgetOrderFieldType();
            PossibleInstances.Add(CommitmentBudgetOrderFieldType);
            CommitmenAmountOrderFieldType = new CommitmenAmountOrderFieldType();
            PossibleInstances.Add(CommitmenAmountOrderFieldType);
            CommitmenNoteOrderFieldType = new CommitmenNoteOrderFieldType();
            PossibleInstances.Add(CommitmenNoteOrderFieldType);
            GenInfoOrderFieldType = new GenInfoOrderFieldType();
            PossibleInstances.Add(GenInfoOrderFieldType);
        }

        #endregion Constructors

        #region Constructors

        /// <summary>
        /// Each subclass passes a fixed name, such as "CommitmentBudget", which is the key Parse
        /// compares against.
        /// </summary>
        protected ConfigurationOrderFieldType(string name)
            : base(name)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The field is read-only if the caller asks for it or if the order rules editing out.
        /// Because || short-circuits, IsReadOnlyField is not called when readOnly is true. Example:
        /// an EditableOrderDraft with readOnly false reaches GetEditableField under the default
        /// rule, while any other order goes to GetReadOnlyField.
        /// </summary>
        public FieldBase GetField(string fieldIdParameter, Order order, bool readOnly)
        {
            return readOnly || IsReadOnlyField(order) ? GetReadOnlyField(fieldIdParameter, order) : GetEditableField(fieldIdParameter, order);
        }

        /// <summary>
        /// Must handle any order kind, since GetField sends every read-only request here. A
        /// subclass can return null when there is nothing to show, as
        /// CommitmentBudgetOrderFieldType does.
        /// </summary>
        internal abstract FieldBase GetReadOnlyField(string fieldIdParameter, Order order);

        /// <summary>
        /// Reached through GetField only when readOnly is false and IsReadOnlyField returned false,
        /// so overrides can rely on the order passing their own IsReadOnlyField test.
        /// </summary>
        internal abstract FieldBase GetEditableField(string fieldIdParameter, Order order);

        /// <summary>
        /// Matches the registered name by ordinal comparison, ignoring case: "commitmentbudget"
        /// finds the same instance as "CommitmentBudget". Returns null when no name matches, and
        /// the first match in enumeration order otherwise.
        /// </summary>
        internal static ConfigurationOrderFieldType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion Methods

        #region Protected methods

        /// <summary>
        /// Default rule: only an EditableOrderDraft can be edited. Subclasses may add conditions,
        /// as CommitmentBudgetOrderFieldType does.
        /// </summary>
        protected virtual bool IsReadOnlyField(Order order)
        {
            return !(order is EditableOrderDraft);
        }

        /// <summary>
        /// Dispatches on the business-layer order's runtime type: OrderDraft is tested first, then
        /// OrderTemplate, and anything else is cast to FinalOrder, which throws
        /// InvalidCastException for any other kind. Only the selected delegate runs, so the others
        /// can be trivial, for example a template delegate that returns null.
        /// </summary>
        protected T GetOrderValue<T>(BusinessLayer.Documents.Orders.Order order, Func<OrderDraft, T> orderDraftAction,
         Func<OrderTemplate, T> orderTemplateAction, Func<FinalOrder, T> finalOrderAction)
        {
            return order is OrderDraft ? orderDraftAction((OrderDraft)order) : order is OrderTemplate ? orderTemplateAction((OrderTemplate)order) : finalOrderAction((FinalOrder)order);
        }

        #endregion Protected methods
    }
}
