/*
 * Converts between DriversLogType and the text stored in CarBook.CB_Type, in either direction,
 * using a single two-entry table.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Cars
{
    internal class DriversLogTypeToDbValueConverter
    {
        /// <summary>
        /// This is the single mapping table for both directions. The const strings are compile-time
        /// values, so declaring them below the dictionary is fine.
        /// </summary>
        private static readonly Dictionary<DriversLogType, string> Items = new Dictionary<DriversLogType, string>()
        {
            {DriversLogType.Business, Business},
            {DriversLogType.Private, Private}
        };

        private const string Business = "Business";
        private const string Private = "Private";

        internal string Convert(DriversLogType type)
        {
            // A type that is not in the table throws KeyNotFoundException.
            return Items[type];
        }

        internal DriversLogType Convert(string type)
        {
            // The match ignores case, so "business" yields Business. A null string or an unknown
            // value matches nothing, and First then throws InvalidOperationException.
            return Items.First(x => string.Compare(type, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
