using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>Order item form field type for reserved text.</summary>
    internal class ReservedTextOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        /// <summary>Initializes a new instance of the <see cref="ReservedTextOrderItemFieldType"/> class.</summary>
        internal ReservedTextOrderItemFieldType()
            : base("ReservedText")
        {
        }

        /// <summary>Gets the field.</summary>
        /// <param name="fieldIdParameter">The field id parameter.</param>
        /// <param name="orderItem">The order item.</param>
        /// <returns>Field</returns>
        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            // The reserved text field is omitted rather than shown empty when the item has no
            // text.
            TextField field = null;
            string text = orderItem.BlIReadOnlyOrderItem.TextField;

            if (!string.IsNullOrEmpty(text))
            {
                field = new TextField(text, TextFieldName.Reserved);
                field.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.TextFieldLabel;
            }

            return field;
        }

        /// <summary>Gets the field.</summary>
        /// <param name="fieldIdParameter">The field id parameter.</param>
        /// <param name="orderItem">The order item.</param>
        /// <param name="readOnly">if set to <c>true</c> the order item is readonly.</param>
        /// <returns>Field</returns>
        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            // Read-only items get a plain text field only when text exists; editable items always
            // get an input so text can be added.
            FieldBase field = null;

            if (readOnly)
            {
                string text = orderItem.BlEditableOrderItem.TextField;
                if (!string.IsNullOrEmpty(text))
                {
                    field = new TextField(text, TextFieldName.Reserved);
                    field.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.TextFieldLabel;
                }
            }
            else
            {
                field = new TextEditableField(
                    orderItem.BlEditableOrderItem.TextField,
                    TextFieldName.Reserved,
                    (string val) =>
                    {
                        // The setter writes straight to the business item, so every accepted edit
                        // changes the order item at once.
                        orderItem.BlEditableOrderItem.TextField = val;
                    },
                    null,
                    null,
                    128);
                field.Label = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem.TextFieldLabel;
            }

            return field;
        }

        /// <summary>Gets the field asynchronously.</summary>
        /// <param name="orderItem">Product order item.</param>
        /// <returns>task with the field</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            // Product order items never carry a reserved text field of this kind, so the
            // asynchronous variant always throws.
            throw new System.NotSupportedException();
        }
    }
}
