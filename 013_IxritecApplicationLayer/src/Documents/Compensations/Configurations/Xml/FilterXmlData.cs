/*
 * One product-filter entry from configuration XML: Value goes to
 * ConfigurationProductFilterType.Parse and Parameter goes to GetCompensatedFilter.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.Xml
{
    public class FilterXmlData
    {
        internal FilterXmlData(string value, string parameter)
        {
            Value = value;
            Parameter = parameter;
        }

        internal string Value { get; private set; }

        internal string Parameter { get; private set; }
    }
}
