/*
 * XPath expressions: BuilInFilter selects each filter element, and ProductFiltersPath is the node
 * whose presence decides between the actual and the default configuration.
 */
namespace Ixritec.ApplicationLayer.Products.Configurations.Xml
{
    internal class XmlConfigurationPaths
    {
        internal const string BuilInFilter = "/Configuration/ProductFilters/BuiltInFilter";
        internal const string ProductFiltersPath = "/Configuration/ProductFilters";
    }
}
