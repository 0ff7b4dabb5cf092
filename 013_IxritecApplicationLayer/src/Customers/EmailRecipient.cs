/*
 * Gives one read-only shape to recipients from booking-sheet orders, payments and order mail
 * notifications. Each constructor copies the source's email, name and read-only flag once, and the
 * properties only return those copies.
 */
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Customers
{
    internal class EmailRecipient
    {
        readonly string _email;
        readonly string _name;
        readonly bool _isReadOnly;

        /// <summary>
        /// The values are read at construction, so later changes to the source recipient are not
        /// seen through this object.
        /// </summary>
        internal EmailRecipient(BookingSheetOrderRecipient bookingSheetOrderRecipient)
        {
            _email = bookingSheetOrderRecipient.Email;
            _name = bookingSheetOrderRecipient.Name;
            _isReadOnly = bookingSheetOrderRecipient.IsReadOnly;
        }

        internal EmailRecipient(PaymentEmailRecipient paymentEmailRecipient)
        {
            _email = paymentEmailRecipient.Email;
            _name = paymentEmailRecipient.Name;
            _isReadOnly = paymentEmailRecipient.IsReadOnly;
        }

        internal EmailRecipient(OrderMailNotificationRecipient orderMailNotificationRecipient)
        {
            _email = orderMailNotificationRecipient.Email;
            _name = orderMailNotificationRecipient.Name;
            _isReadOnly = orderMailNotificationRecipient.IsReadOnly;
        }

        internal string Email => _email;

        internal string Name => _name;

        internal bool IsReadOnly => _isReadOnly;
    }
}
