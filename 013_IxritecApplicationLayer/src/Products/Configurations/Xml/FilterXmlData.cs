/*
 * One built-in filter entry read from configuration XML: the filter type name and an optional
 * parameter, which is null when the attribute is absent.
 */
namespace Ixritec.ApplicationLayer.Products.Configurations.Xml
{
    public class FilterXmlData
    {
        internal string Value { get; private set; }
        internal string Parameter { get; private set; }

        internal FilterXmlData(string value, string parameter)
        {
            Value = value;
            Parameter = parameter;
        }
    }
}
