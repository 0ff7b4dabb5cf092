/*
 * One raw flag entry from configuration: the Id (a built-in type name or a custom flag Id), its
 * color text, and which kind it is.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.Xml
{
    public class ReceivableFlagXmlData
    {
        public ReceivableFlagXmlData(string id, string color, bool isBuiltIn)
        {
            Id = id;
            Color = color;
            IsBuiltIn = isBuiltIn;
        }

        public string Id { get; set; }
        public string Color { get; set; }
        public bool IsBuiltIn { get; private set; }
    }
}
