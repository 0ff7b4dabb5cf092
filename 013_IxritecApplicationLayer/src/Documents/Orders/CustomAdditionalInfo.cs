/*
 * Read-only wrapper that passes through the text, value and extension id of a business-layer
 * additional-info entry.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class CustomAdditionalInfo
    {
        private readonly BusinessLayer.Documents.Orders.CustomAdditionalInfo _customAdditionalInfo;

        internal CustomAdditionalInfo(BusinessLayer.Documents.Orders.CustomAdditionalInfo customAdditionalInfo)
        {
            _customAdditionalInfo = customAdditionalInfo;
        }

        public string Text
        {
            get { return _customAdditionalInfo.Text; }
        }

        public string Value
        {
            get { return _customAdditionalInfo.Value; }
        }

        public string ExtensionId
        {
            get { return _customAdditionalInfo.ExtensionId; }
        }
    }
}
