/*
 * Locations of the configuration settings, plus the Id that marks a product information child as a
 * built-in item.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.Xml
{
    internal class XmlConfigurationPaths
    {
        internal const string ProductInformation = "/Configuration/ProductList/ProductInformation";
        internal const string BuildInProductInformationPath = "BuiltInItem";
        internal const string HighlightNewBookingSheets = "/Configuration/GeneralSettings/HighlightNewBookingSheets";
    }
}
