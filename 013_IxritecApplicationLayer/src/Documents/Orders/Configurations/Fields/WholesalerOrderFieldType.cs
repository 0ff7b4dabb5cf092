using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>Order form field type for wholesaler</summary>
    internal class WholesalerOrderFieldType : ConfigurationOrderFieldType
    {
        /// <summary>Initializes a new instance of the <see cref="WholesalerOrderFieldType"/> class.</summary>
        internal WholesalerOrderFieldType()
            : base("Wholesaler")
        {
        }

        /// <summary>Gets the read only field.</summary>
        /// <param name="fieldIdParameter">The field id parameter.</param>
        /// <param name="order">The order.</param>
        /// <returns>Field</returns>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            // The wholesaler read-only field is built even when the order has no wholesaler and
            // then holds null.
            return new OneFromManyField<Ixritec.ApplicationLayer.Customers.Customer>(GetWholesaler(order.BlOrder), OneFromManyFieldName.Wholesaler);
        }

        /// <summary>Gets the editable field.</summary>
        /// <param name="fieldIdParameter">The field id parameter.</param>
        /// <param name="order">The order.</param>
        /// <returns>Field</returns>
        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // Only editable drafts may request the editable field; other order types make this
            // cast throw.
            var orderDraft = (EditableOrderDraft)order;

            return new WholesalerEditableField(GetWholesaler(order.BlOrder), orderDraft);
        }

        private Ixritec.ApplicationLayer.Customers.Customer GetWholesaler(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            // Drafts, templates and final orders each supply their wholesaler through their own
            // selector.
            var blWholesaler = this.GetOrderValue(
                order,
                draft => draft.Wholesaler,
                template => template.Wholesaler,
                final => final.Wholesaler);

            Ixritec.ApplicationLayer.Customers.Customer alWholesaler = null;
            // The business wholesaler is wrapped only when present, so a missing wholesaler yields
            // null instead of an empty customer.
            if (blWholesaler != null)
            {
                alWholesaler = new Ixritec.ApplicationLayer.Customers.Customer(blWholesaler);
            }

            return alWholesaler;
        }
    }
}
