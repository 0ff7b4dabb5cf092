/*
 * Additional info entry built from a business-layer CustomAdditionalInfo, copying its text, value
 * and document-related flag into the base and keeping its extension id.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    using CustomAdditionalInfo = Ixritec.BusinessLayer.Documents.Orders.CustomAdditionalInfo;

    public class CustomOrderProductAdditionalInfo : OrderProductAdditionalInfo
    {
        internal CustomOrderProductAdditionalInfo(CustomAdditionalInfo customAdditionalInfo, ProductAdditionalInfoProperties additionalInfoProperties)
            :base(customAdditionalInfo.Text, customAdditionalInfo.Value, customAdditionalInfo.IsDocumentRelated, additionalInfoProperties)
        {
            // ExtensionId is internal, so only code in this assembly can tell which extension
            // supplied the entry.
            ExtensionId = customAdditionalInfo.ExtensionId;
        }

        internal string ExtensionId { get; }
    }
}
