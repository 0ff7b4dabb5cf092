/*
 * Base for every additional info entry shown for an order product, holding display text, a value,
 * a document-related flag and the configured properties; only the value can change after
 * construction.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    public abstract class OrderProductAdditionalInfo
    {
        internal OrderProductAdditionalInfo(string text, string value, bool isDocumentRelated, ProductAdditionalInfoProperties additionalProperties)
        {
            Text = text;
            Value = value;
            IsDocumentRelated = isDocumentRelated;
            AdditionalProperties = additionalProperties;
        }

        public string Text { get; private set; }

        public string Value { get; private set; }

        public ProductAdditionalInfoProperties AdditionalProperties { get; }

        internal bool IsDocumentRelated { get; private set; }
        
        /// <summary>
        /// SetValue lets code in this assembly replace the value after creation while the property
        /// setter stays private; Text and the flag stay fixed.
        /// </summary>
        internal void SetValue(string newValue)
        {
            Value = newValue;
        }
    }
}
