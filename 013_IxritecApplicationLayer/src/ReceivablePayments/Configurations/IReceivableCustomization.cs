/*
 * Contract that builds a ReceivableCustomFlag from an id, a color passed as a string, and a
 * CultureInfo.
 */
using System.Globalization;
using Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations
{
    interface IReceivableCustomization
    {
        ReceivableCustomFlag GetCustomReceivableFlag(string id, string color, CultureInfo cultureInfo);
    }
}
