/*
 * Maps BookingSheetType values to and from the strings stored in the database, using one static
 * dictionary for both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    internal class BookingSheetDefinitionTypeToDbValueConverter
    {
        private const string Suggested = "Suggested";
        private const string Official = "Official";

        /// <summary>
        /// Only Suggested and Official have entries, so passing any other type to
        /// Convert(BookingSheetType) throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<BookingSheetType, string> Items = new Dictionary<BookingSheetType, string>
                                                                             {
                                                                                 {
                                                                                     BookingSheetType.Suggested,
                                                                                     Suggested
                                                                                 },
                                                                                 {
                                                                                     BookingSheetType.Official,
                                                                                     Official
                                                                                 }
                                                                             };

        internal string Convert(BookingSheetType status)
        {
            return Items[status];
        }

        /// <summary>
        /// Matching ignores case, so "official" and "OFFICIAL" both give Official. A string that
        /// matches no entry, null included, makes First throw InvalidOperationException.
        /// </summary>
        internal BookingSheetType Convert(string status)
        {
            return Items.First(
                x => string.Compare(status, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
