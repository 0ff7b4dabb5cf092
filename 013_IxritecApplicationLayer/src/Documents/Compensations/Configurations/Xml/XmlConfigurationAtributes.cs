/*
 * Attribute names and the two default-product-selection values used when reading configuration
 * XML; only "Automatically" enables default-barcode product selection.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.Xml
{
    internal class XmlConfigurationAtributes
    {
        internal const string ValueString = "Value";
        internal const string ParameterString = "Parameter";
        internal const string DefaultProductSelectionManuallyValue = "Manually";
        internal const string DefaultProductSelectionAutomaticallyValue = "Automatically";
    }
}
