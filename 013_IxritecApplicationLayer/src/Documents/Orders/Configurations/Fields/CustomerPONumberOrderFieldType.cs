/*
 * Builds the customer purchase-order number field for an order header, either read-only or
 * editable. The value is read through the base class's GetOrderValue, which gets one selector for
 * each order kind: draft, template and final. The editable form writes back through the draft's
 * own setters.
 */
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    internal class CustomerPONumberOrderFieldType : ConfigurationOrderFieldType
    {
        #region Construction

        internal CustomerPONumberOrderFieldType() : base("CustomerPONumber")
        {
        }

        #endregion


        #region Field building

        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            // A null or empty value gives no field at all. GetOrderPONumber is called twice, once
            // for this test and once for the value.
            if (!string.IsNullOrEmpty(GetOrderPONumber(order.BlOrder)))
            {
                return new TextField(GetOrderPONumber(order.BlOrder), TextFieldName.CustomerPONumber);
            }
            else
            {
                return null;
            }
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // The cast assumes the order is an EditableOrderDraft. Any other Order throws
            // InvalidCastException here.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;

            // The synchronous setter is wrapped in a lambda, and the asynchronous setter is passed
            // as a method group.
            return new TextEditableField(GetOrderPONumber(order.BlOrder), 
                                         TextFieldName.CustomerPONumber, 
                                         null, 
                                         (val) => orderDraft.SetOrderPONumber(val), 
                                         orderDraft.SetOrderPONumberAsync, 
                                         25);
        }

        #endregion


        #region Helpers

        private string GetOrderPONumber(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            return GetOrderValue(order, 
                                 draft => draft.OrderPONumber, 
                                 template => template.OrderPONumber,
                                 final => final.OrderPONumber);
        }

        #endregion
    }
}
