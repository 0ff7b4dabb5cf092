/*
 * Subclass of Json.NET's StringEnumConverter that adds nothing; enums serialize as their names.
 */
using Newtonsoft.Json.Converters;

namespace Ixritec.ApplicationLayer.Customers
{
    internal class StringEnumConverter : Newtonsoft.Json.Converters.StringEnumConverter
    {
        public StringEnumConverter()
        {
        }
    }
}
