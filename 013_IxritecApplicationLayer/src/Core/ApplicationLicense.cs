/*
 * Builds the license text shown to users, ending with the year read from CurrentDateTime.Instance
 * each time the property is read.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ixritec.ApplicationLayer.Core
{
    // In app used under IoC container, do not delete
    [SuppressMessage("Microsoft.Globalization", "CA1303:Literals should not be passed as localized parameters", MessageId = "System.String.Format(System.String,System.Object)", Justification = "String format doesn't not need to be localized. It is permanent license value.")]
    public class ApplicationLicense
    {
        public static string DisplayValue
        {
            get
            {
                // The string is not cached: each get formats it again, so the year always follows
                // the current date provider.
                return string.Format("Fieldline by Example Holdings {0}", CurrentDateTime.Instance.Get().Year);
            }
        }
    }
}
