/*
 * Builds the payment-term field of an order, either for display or for editing a draft. The
 * read-only path reads the business-layer payment term from the draft, template or final order and
 * wraps it in the application-layer PaymentTerm. It returns a one-from-many field only when the
 * order has a term, and null otherwise. The editable path treats the order as an
 * EditableOrderDraft. It offers a PaymentTermOrderField only when at least one payment term can be
 * loaded. That field starts at the order's current term, which may be null.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.PaymentTerms;
using PaymentTerm = Ixritec.ApplicationLayer.PaymentTerms.PaymentTerm;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Represents payment term one from many configuration order field type.
    /// </summary>
    internal class PaymentTermOrderFieldType : ConfigurationOrderFieldType
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentTermOrderFieldType"/> class.
        /// </summary>
        internal PaymentTermOrderFieldType()
            : base(typeof(PaymentTerm).Name)
        {
        }

        #endregion // ctor

        #region Implementation of abstract methods

        /// <see cref="ConfigurationOrderFieldType"/>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            FieldBase field = null;

            // A null term means the order has none, so no read-only field is created and the
            // method returns null.
            PaymentTerms.PaymentTerm paymentTerm = this.GetPaymentTerm(order.BlOrder);
            if (paymentTerm != null)
            {
                // The alias makes PaymentTerm the application-layer type, so the field's choices
                // are application-layer terms.
                field = new OneFromManyField<PaymentTerm>(paymentTerm, OneFromManyFieldName.PaymentTerm);
            }

            return field;
        }

        /// <see cref="ConfigurationOrderFieldType"/>
        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            FieldBase field = null;

            // The cast throws InvalidCastException if the order passed in is not an
            // EditableOrderDraft.
            EditableOrderDraft editableOrder = (EditableOrderDraft)order;
            // The collection is loaded only to count the available terms. It is not passed to the
            // field, so an empty catalogue yields a null field.
            PaymentTermCollection paymentTermCollection = new PaymentTermCollection();
            paymentTermCollection.LoadItems();
            if (paymentTermCollection.Count > 0)
            {
                // The current term may be null here, for example on a draft with no term chosen
                // yet. The field is still created because choices exist.
                field = new PaymentTermOrderField(this.GetPaymentTerm(order.BlOrder), editableOrder);

            }

            return field;
        }

        #endregion // Implementation of abstract methods

        #region Private methods

        /// <summary>
        /// Hands GetOrderValue one selector for each order kind (draft, template, final). A
        /// non-null business-layer term is wrapped in a new application-layer PaymentTerm, and null
        /// stays null.
        /// </summary>
        private PaymentTerm GetPaymentTerm(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            Ixritec.BusinessLayer.PaymentTerms.PaymentTerm blPaymentTerm = this.GetOrderValue(
                order,
                draft => draft.PaymentTerm,
                template => template.PaymentTerm,
                final => final.PaymentTerm);
            PaymentTerm paymentTerm = null;

            if (blPaymentTerm != null)
            {
                paymentTerm = new PaymentTerm(blPaymentTerm);
            }

            return paymentTerm;
        }

        #endregion // Private methods
    }
}
