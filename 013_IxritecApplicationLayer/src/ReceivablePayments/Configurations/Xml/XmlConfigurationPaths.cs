/*
 * XPath to the receivable flags node and the element kinds recognized beneath it.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.Xml
{
    internal class XmlConfigurationPaths
    {
        internal const string ReceivableFlagsPath = "/Configuration/ReceivableFlags";
        internal const string BuiltInFlag = "BuiltInFlag";
        internal const string CustomFlag = "CustomFlag";
    }
}
