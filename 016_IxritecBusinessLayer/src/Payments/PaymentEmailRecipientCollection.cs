/*
 * Keeps the email recipients of one payment in memory. LoadItems must run before lookups, adds,
 * removals or Count, which otherwise throw InvalidOperationException. LoadItems reads the
 * PaymentRecipient rows of the payment, each joined with its editable-recipient row when one
 * exists, or starts an empty list when the collection has no payment. Adds and removals change
 * only the in-memory list, and a later LoadItems call replaces that list with the stored rows
 * again.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Payments
{
    public class PaymentEmailRecipientCollection : IEnumerable<PaymentEmailRecipient>
    {
        #region Members

        #region · Constants ·

        private const string LoadItemsStatement =
            @"
         select PaymentRecipient.PMTR_Mail as Email,
                PaymentRecipient.PMTR_RecipientName as Name,
                PaymentRecipient.PMTR_Sent as SentDate,
                EditablePaymentEmailRecipients.EPER_Mail as JoinedMail
         from PaymentRecipient
            left outer join EditablePaymentEmailRecipients
              on EditablePaymentEmailRecipients.EPER_Mail = PaymentRecipient.PMTR_Mail
             and EditablePaymentEmailRecipients.PMT_ID = PaymentRecipient.PMT_ID
         where PaymentRecipient.PMT_ID = @paymentRecipientId";

        #endregion

        #region · Fields ·

        /// <summary>
        /// Null when the collection is built with the parameterless constructor; LoadItems then
        /// yields an empty list.
        /// </summary>
        private readonly HistoricalPayment _historicalPayment;

        /// <summary>
        /// Null until LoadItems runs; the IsLoaded checks guard the members that dereference it.
        /// </summary>
        private List<PaymentEmailRecipient> _recipients;

        #endregion
        #endregion
        #region Properties

        #region · Properties ·

        public bool IsLoaded { get; private set; }

        #endregion
        #endregion
        #region Methods

        #region · Internal Constructors

        internal PaymentEmailRecipientCollection(HistoricalPayment historicalPayment)
        {
            _historicalPayment = historicalPayment;
        }

        internal PaymentEmailRecipientCollection()
        {
        }

        #endregion

        #region · Public Methods ·

        public PaymentEmailRecipient GetPaymentRecipient(string email)
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            // Matches on exact, case-sensitive string equality and returns null when no recipient
            // has the address.
            return _recipients.FirstOrDefault(x => x.Email == email);
        }

        public PaymentEmailRecipient GetPaymentRecipientAtIndex(int index)
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            // Indexes the list directly, so an index outside 0 to Count() - 1 throws
            // ArgumentOutOfRangeException.
            return _recipients[index];
        }

        public PaymentEmailRecipient AddItem(string email)
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            // Adding an address that is already in the list throws InvalidOperationException; the
            // comparison is case-sensitive.
            if (_recipients.FirstOrDefault(x => x.Email == email) != null)
                throw new InvalidOperationException();

            var paymentEmailRecipient = new PaymentEmailRecipient(email);
            _recipients.Add(paymentEmailRecipient);
            return paymentEmailRecipient;
        }

        public PaymentEmailRecipient AddItem(Contact contact)
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            // Same duplicate rule as the address overload, keyed on the contact's email.
            if (_recipients.FirstOrDefault(x => x.Email == contact.Email) != null)
                throw new InvalidOperationException();

            var paymentEmailRecipient = new PaymentEmailRecipient(contact);
            _recipients.Add(paymentEmailRecipient);
            return paymentEmailRecipient;
        }

        public void RemoveItem(PaymentEmailRecipient paymentEmailRecipient)
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            // Read-only recipients, those loaded without an editable-recipient row, cannot be
            // removed.
            if (paymentEmailRecipient.IsReadOnly)
                throw new InvalidOperationException();

            // Removes the first entry with the same address rather than the given instance; when
            // none matches, Remove receives null and the list is left unchanged.
            _recipients.Remove(_recipients.FirstOrDefault(x => x.Email == paymentEmailRecipient.Email));
        }

        public void LoadItems()
        {
            // A fresh list is created on every call, dropping any adds and removals made since the
            // last load.
            _recipients = new List<PaymentEmailRecipient>();

            if (_historicalPayment != null)
            {
                using (DbDataReader readerRows = DatabaseContext.Current.Database.ExecuteQuery(LoadItemsStatement, true, new DbIntParameter("paymentRecipientId", _historicalPayment.PaymentInternalId)))
                {
                    foreach (DbDataReaderData readerRow in readerRows)
                        _recipients.Add(new PaymentEmailRecipient(readerRow));
                }
            }

            IsLoaded = true;
        }

        public int Count()
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            return _recipients.Count;
        }

        public IEnumerator<PaymentEmailRecipient> GetEnumerator()
        {
            // Unlike the other members, enumeration before LoadItems does not throw and yields
            // nothing.
            return (_recipients ?? Enumerable.Empty<PaymentEmailRecipient>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #endregion
    }
}
