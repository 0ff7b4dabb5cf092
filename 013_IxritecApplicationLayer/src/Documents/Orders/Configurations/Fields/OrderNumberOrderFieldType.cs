namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    using System;

    using Core.Fields;

    /// <summary>
    /// Exposes the order number as a read-only text field; the number is given by the system and
    /// is never editable.
    /// </summary>
    internal class OrderNumberOrderFieldType : ConfigurationOrderFieldType
    {
        internal OrderNumberOrderFieldType()
            : base("OrderNumber")
        {
        }

        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            TextField field = null;

            string orderNumber = order.BlOrder.OrderNumber;
            // No number yet (a new draft) gives no field.
            if (!string.IsNullOrEmpty(orderNumber))
            {
                field = new TextField(orderNumber, TextFieldName.OrderNumber);
            }

            return field;
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            throw new NotSupportedException();
        }

        protected override bool IsReadOnlyField(Order order)
        {
            return true;
        }
    }
}
