/*
 * Builds the delivery-date field for an order header, either read-only or editable. The nullable
 * date is read through GetOrderValue with one selector for each order kind. The editable form
 * writes back through the draft's setters.
 */
using System;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    internal class DeliveryDateOrderFieldType : ConfigurationOrderFieldType
    {
        #region Construction

        internal DeliveryDateOrderFieldType() : base("DeliveryDate")
        {
        }

        #endregion


        #region Field building

        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            // Unlike the text header fields, a read-only field is returned even when the date is
            // null.
            return new DateField(GetDeliveryDate(order.BlOrder), DateFieldName.DeliveryDate);
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // Any Order that is not an EditableOrderDraft makes this cast throw
            // InvalidCastException.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;

            return new DateEditableField(GetDeliveryDate(order.BlOrder), 
                                         DateFieldName.DeliveryDate, 
                                         null, 
                                         (val) => orderDraft.SetDeliveryDate(val), 
                                         orderDraft.SetDeliveryDateAsync, 
                                         true);
        }

        #endregion


        #region Helpers

        private DateTime? GetDeliveryDate(BusinessLayer.Documents.Orders.Order order)
        {
            // Each selector reads the same DeliveryDate property from the matching order kind.
            return GetOrderValue(order,
                                 draft => draft.DeliveryDate,
                                 template => template.DeliveryDate,
                                 final => final.DeliveryDate);
        }

        #endregion
    }
}
