/*
 * Read-only application-layer view of a business payment email recipient. It passes through the
 * recipient's address, name, sent date and read-only flag, and keeps the wrapped object reachable
 * internally through BlPaymentEmailRecipient.
 */
using System;

namespace Ixritec.ApplicationLayer.Payments
{
    public class PaymentEmailRecipient
    {
        private readonly BusinessLayer.Payments.PaymentEmailRecipient _paymentEmailRecipient;

        public PaymentEmailRecipient(BusinessLayer.Payments.PaymentEmailRecipient paymentEmailRecipient)
        {
            _paymentEmailRecipient = paymentEmailRecipient;
        }

        public string Email => _paymentEmailRecipient.Email;

        public string Name => _paymentEmailRecipient.Name;

        public DateTime? SentDate => _paymentEmailRecipient.SentDate;

        public bool IsReadOnly => _paymentEmailRecipient.IsReadOnly;

        internal BusinessLayer.Payments.PaymentEmailRecipient BlPaymentEmailRecipient => _paymentEmailRecipient;
    }
}
