/*
 * Maps AbsenceStatus values to the text stored in status columns and back. Both directions use one
 * static dictionary, so adding a status means adding one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Absences
{
    internal class AbsenceStatusToDbValueConverter
    {
        private const string Pending = "Pending";
        private const string Approved = "Approved";
        private const string Rejected = "Rejected";
        private const string Canceled = "Canceled";

        private static readonly Dictionary<AbsenceStatus, string> Items = new Dictionary<AbsenceStatus, string>
        {
            { AbsenceStatus.Pending, Pending },
            { AbsenceStatus.Approved, Approved },
            { AbsenceStatus.Rejected, Rejected },
            { AbsenceStatus.Canceled, Canceled },
        };

        internal string Convert(AbsenceStatus status)
        {
            // An undefined enum value, such as (AbsenceStatus)5, throws KeyNotFoundException.
            return Items[status];
        }

        internal AbsenceStatus Convert(string status)
        {
            // Matching ignores case, so "approved" gives Approved; null or unknown text throws
            // InvalidOperationException from First.
            return Items
                .First(x => string.Compare(status, x.Value, StringComparison.OrdinalIgnoreCase) == 0)
                .Key;
        }
    }
}
