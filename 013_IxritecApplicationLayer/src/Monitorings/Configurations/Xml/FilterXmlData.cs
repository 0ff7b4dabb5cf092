/*
 * Holds one product filter entry: Value selects the filter type and Parameter is passed to its
 * builders; both are fixed at construction.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Configurations.Xml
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
