/*
 * Exposes the order's reserved text as a field. The read-only path returns a labelled TextField
 * only when the text is neither null nor empty. The editable path always returns an editable field
 * for the draft, which writes back through SetTextField and SetTextFieldAsync. GetTextField reads
 * TextField from the draft, template or final order through the base GetOrderValue.
 */
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Represents reserved text configuration order field type.
    /// </summary>
    internal class ReservedTextOrderFieldType : ConfigurationOrderFieldType
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReservedTextOrderFieldType"/> class.
        /// </summary>
        internal ReservedTextOrderFieldType()
            : base("ReservedText")
        {
        }

        #endregion // ctor

        #region Implementation of abstract methods

        /// <see cref="ConfigurationOrderFieldType"/>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            FieldBase field = null;

            string blTextField = this.GetTextField(order.BlOrder);
            // Both null and the empty string yield no read-only field, so an empty text is not
            // shown.
            if (!string.IsNullOrEmpty(blTextField))
            {
                field = new TextField(blTextField, TextFieldName.Reserved);
                field.Label = Ixritec.BusinessLayer.Documents.Orders.Order.TextFieldLabel;
            }

            return field;
        }

        /// <see cref="ConfigurationOrderFieldType"/>
        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // The cast throws InvalidCastException unless the order is an EditableOrderDraft.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;
            // The field is returned even when the text is null or empty, with 128 as its trailing
            // size argument and the order's TextFieldLabel.
            return new TextEditableField(
                this.GetTextField(order.BlOrder),
                TextFieldName.Reserved,
                null,
                val => orderDraft.SetTextField(val),
                orderDraft.SetTextFieldAsync,
                128)
            {Label = Ixritec.BusinessLayer.Documents.Orders.Order.TextFieldLabel};
        }

        #endregion // Implementation of abstract methods

        #region Private methods

        /// <summary>
        /// Passes one selector for each order kind to GetOrderValue, mirroring the decimal and
        /// integer variants.
        /// </summary>
        private string GetTextField(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            return this.GetOrderValue(
                order, 
                draft => draft.TextField, 
                template => template.TextField, 
                final => final.TextField);
        }

        #endregion // Private methods
    }
}
