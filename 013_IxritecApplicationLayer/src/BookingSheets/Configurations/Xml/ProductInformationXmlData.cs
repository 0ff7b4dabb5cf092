/*
 * An immutable pair of a raw configuration value and a flag. XmlConfigurationParser creates it
 * with IsBuiltIn set to true.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.Xml
{
    internal class ProductInformationXmlData
    {
        internal ProductInformationXmlData(string xmlData, bool isBuiltIn)
        {
            XmlData = xmlData;
            IsBuiltIn = isBuiltIn;
        }

        internal string XmlData { get; private set; }
        internal bool IsBuiltIn { get; private set; }
    }
}
