/*
 * Attribute names read from each BuiltInFilter element: Value names the filter type and Parameter
 * holds its argument.
 */
namespace Ixritec.ApplicationLayer.Products.Configurations.Xml
{
    internal class XmlConfigurationAtributes
    {
        internal const string ValueString = "Value";
        internal const string ParameterString = "Parameter";
    }
}
