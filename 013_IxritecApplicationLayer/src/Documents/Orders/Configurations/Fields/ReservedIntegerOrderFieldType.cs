/*
 * Exposes the order's reserved integer value as a field. The read-only path returns a labelled
 * IntegerField only when the value is present, and null otherwise. The editable path always
 * returns an editable field for the draft, which writes back through SetIntegerField and
 * SetIntegerFieldAsync. GetIntegerField reads IntegerField from the draft, template or final order
 * through the base GetOrderValue.
 */
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Represents reserved integer configuration order field type.
    /// </summary>
    internal class ReservedIntegerOrderFieldType : ConfigurationOrderFieldType
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReservedIntegerOrderFieldType"/> class.
        /// </summary>
        internal ReservedIntegerOrderFieldType()
            : base("ReservedInteger")
        {
        }

        #endregion // ctor

        #region Implementation of abstract methods

        /// <see cref="ConfigurationOrderFieldType"/>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            FieldBase field = null;

            // The value is read once for the presence check and again for the field, so
            // GetOrderValue runs twice on this path.
            if (GetIntegerField(order.BlOrder).HasValue)
            {
                field = new IntegerField(GetIntegerField(order.BlOrder), IntegerFieldName.Reserved);
                field.Label = Ixritec.BusinessLayer.Documents.Orders.Order.IntegerFieldLabel;
            }

            return field;
        }

        /// <see cref="ConfigurationOrderFieldType"/>
        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // The cast throws InvalidCastException unless the order is an EditableOrderDraft.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;

            // No trailing size arguments are passed here, unlike the decimal field's 14 and 4. The
            // field is created even when the value is null.
            FieldBase field = new IntegerEditableField(
                GetIntegerField(order.BlOrder),
                IntegerFieldName.Reserved,
                null,
                val => orderDraft.SetIntegerField(val),
                orderDraft.SetIntegerFieldAsync)
                                  {
                                      Label = Ixritec.BusinessLayer.Documents.Orders.Order.IntegerFieldLabel
                                  };

            return field;
        }

        #endregion // Implementation of abstract methods

        #region Private methods

        /// <summary>
        /// Passes one selector for each order kind to GetOrderValue, mirroring the decimal and text
        /// variants.
        /// </summary>
        private int? GetIntegerField(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            return this.GetOrderValue(
                order, 
                draft => draft.IntegerField, 
                template => template.IntegerField, 
                final => final.IntegerField);
        }

        #endregion // Private methods
    }
}
