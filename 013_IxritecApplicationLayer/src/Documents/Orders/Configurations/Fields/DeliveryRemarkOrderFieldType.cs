/*
 * Builds the delivery-remark text field for an order header, either read-only or editable. The
 * value is read through GetOrderValue with one selector for each order kind, and edits go back
 * through the draft's setters.
 */
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    internal class DeliveryRemarkOrderFieldType : ConfigurationOrderFieldType
    {
        #region Construction

        internal DeliveryRemarkOrderFieldType() : base("DeliveryRemark")
        {
        }

        #endregion


        #region Field building

        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            string deliveryRemark = GetDeliveryRemark(order.BlOrder);

            // Only null suppresses the field. An empty string still produces a TextField, unlike
            // the purchase-order number field, which also drops empty values.
            if (deliveryRemark != null)
            {
                return new TextField(deliveryRemark, TextFieldName.DeliveryRemark);
            }
            else
            {
                return null;
            }
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // The cast throws InvalidCastException for any Order that is not an
            // EditableOrderDraft.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;

            // The sync setter is wrapped in a lambda, while the async setter is passed directly.
            return new TextEditableField(GetDeliveryRemark(order.BlOrder), 
                                         TextFieldName.DeliveryRemark, 
                                         null, 
                                         (val) => orderDraft.SetDeliveryRemark(val),
                                         orderDraft.SetDeliveryRemarkAsync, 
                                         255);
        }

        #endregion


        #region Helpers

        private string GetDeliveryRemark(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            return GetOrderValue(order, 
                                 draft => draft.DeliveryRemark,
                                 template => template.DeliveryRemark,
                                 final => final.DeliveryRemark);
        }

        #endregion
    }
}
