/*
 * Names of the XML attributes read from receivable flag elements.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.Xml
{
    internal class XmlConfigurationAtributes
    {
        internal const string ValueString = "Value";
        internal const string IdString = "Id";
        internal const string ColorString = "Color";
    }
}
