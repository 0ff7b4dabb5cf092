/*
 * Exposes the order's reserved decimal value as a field. The read-only path returns a labelled
 * DecimalField only when the value is present, and null otherwise. The editable path always
 * returns an editable field for the draft, even when the value is empty. That field writes back
 * through the draft's SetDecimalField and SetDecimalFieldAsync. GetDecimalField reads DecimalField
 * from the draft, template or final order through the base GetOrderValue.
 */
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Represents reserved decimal configuration order field type.
    /// </summary>
    internal class ReservedDecimalOrderFieldType : ConfigurationOrderFieldType
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReservedDecimalOrderFieldType"/> class.
        /// </summary>
        internal ReservedDecimalOrderFieldType()
            : base("ReservedDecimal")
        {
        }

        #endregion // ctor

        #region Implementation of abstract methods

        /// <see cref="ConfigurationOrderFieldType"/>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            FieldBase field = null;

            decimal? blDecimalField = this.GetDecimalField(order.BlOrder);
            
            // A null value yields no read-only field, so nothing is shown. Zero still produces a
            // field.
            if (blDecimalField.HasValue)
            {
                field = new DecimalField(blDecimalField, DecimalFieldName.Reserved);
                field.Label = Ixritec.BusinessLayer.Documents.Orders.Order.DecimalFieldLabel;
            }

            return field;
        }

        /// <see cref="ConfigurationOrderFieldType"/>
        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // The cast throws InvalidCastException unless the order is an EditableOrderDraft.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;
            // The value may be null, and the field is still created so an empty value can be
            // filled in. The trailing 14 and 4 fill the positions that other fields here name
            // numberOfDigits and numberOfDecimalPlaces.
            FieldBase field = new DecimalEditableField(
                this.GetDecimalField(order.BlOrder),
                DecimalFieldName.Reserved,
                null,
                val => orderDraft.SetDecimalField(val),
                orderDraft.SetDecimalFieldAsync,
                14,
                4) { Label = Ixritec.BusinessLayer.Documents.Orders.Order.DecimalFieldLabel };

            return field;
        }

        #endregion // Implementation of abstract methods

        #region Private methods

        /// <summary>
        /// Passes one selector for each order kind to GetOrderValue, so draft, template and final
        /// orders are all read the same way.
        /// </summary>
        private decimal? GetDecimalField(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            return this.GetOrderValue(
                order, 
                draft => draft.DecimalField, 
                template => template.DecimalField, 
                final => final.DecimalField);
        }

        #endregion // Private methods
    }
}
