/*
 * Maps a CashDeskType to the single-letter code used for it in the database; a type missing from
 * the dictionary makes GetDbIdentifier throw KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    internal class CashDeskTypeConverter
    {
        private static readonly Dictionary<CashDeskType, string> Items = new Dictionary<CashDeskType, string>
        {
            {CashDeskType.Cash,"M"},
            {CashDeskType.Document,"H" }
        };

        private const string Cash = "M";
        private const string Cheque = "H";

        internal string GetDbIdentifier(CashDeskType cashDeskType)
        {
            return Items[cashDeskType];
        }
    }
}
