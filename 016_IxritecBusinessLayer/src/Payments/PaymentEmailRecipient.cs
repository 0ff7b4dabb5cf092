/*
 * Holds one email recipient of a payment: address, display name, sent date and whether it may be
 * removed. A recipient comes from a stored PaymentRecipient row, from a bare address, or from a
 * contact; only the stored ones can be read-only.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Ixritec.BusinessLayer.Payments
{
    public class PaymentEmailRecipient
    {
        #region Properties

        #region · Properties ·

        public string Email { get; private set; }

        public string Name { get; private set; }

        public Nullable<DateTime> SentDate { get; private set; }

        public bool IsReadOnly { get; private set; }

        #endregion
        #endregion
        #region Methods

        #region · Internal Constructors ·

        internal PaymentEmailRecipient(DbDataReaderData readerRow)
        {
            Name = readerRow.GetStringValue("Name", true);
            Email = readerRow.GetStringValue("Email", true);
            SentDate = readerRow.GetDateTimeValue("SentDate");
            // A stored recipient with no matching EditablePaymentEmailRecipients row for the same
            // payment reads back JoinedMail as null and becomes read-only.
            IsReadOnly = readerRow.GetStringValue("JoinedMail", true) == null;
        }

        /// <summary>
        /// New recipients have no name or sent date and are never read-only.
        /// </summary>
        internal PaymentEmailRecipient(string email)
        {
            Email = email;
            IsReadOnly = false;
        }

        internal PaymentEmailRecipient(Contact contact)
        {
            Email = contact.Email;
            var stringValues = new string[] { contact.Name, contact.Name2, contact.Name3, contact.Name4 };
            // Empty name parts are skipped, so the parts "A", null, "C" and "" join to "A, C";
            // with no parts the name is an empty string.
            Name = String.Join(", ", stringValues.Where(x => !String.IsNullOrEmpty(x)));
            IsReadOnly = false;
        }

        #endregion

        #endregion
    }
}
