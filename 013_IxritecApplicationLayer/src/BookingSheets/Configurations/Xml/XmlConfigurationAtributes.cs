/*
 * Name of the attribute that holds each configuration node's setting value.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.Xml
{
    internal class XmlConfigurationAtributes
    {
        internal const string ValueString = "Value";
    }
}
