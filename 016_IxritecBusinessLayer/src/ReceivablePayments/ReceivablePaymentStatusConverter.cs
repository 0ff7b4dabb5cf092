/*
 * Maps ReceivablePaymentStatus values to the one-letter codes stored in the database and back
 * again. GetDbIdentifier throws KeyNotFoundException for a status missing from the table.
 * GetPaymentStatus matches codes ignoring case and throws InvalidOperationException when none
 * matches, null included.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    internal class ReceivablePaymentStatusConverter
    {
        private const string Created = "C";
        private const string Canceled = "S";

        private static readonly Dictionary<ReceivablePaymentStatus, string> Items = new Dictionary<ReceivablePaymentStatus, string>()
        {
            { ReceivablePaymentStatus.Created, Created },
            { ReceivablePaymentStatus.Canceled, Canceled }
        };

        internal string GetDbIdentifier(ReceivablePaymentStatus receivablePaymentStatus) => Items[receivablePaymentStatus];

        internal ReceivablePaymentStatus GetPaymentStatus(string dbIdentifier)
        {
            return Items.First(x => string.Compare(dbIdentifier, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
