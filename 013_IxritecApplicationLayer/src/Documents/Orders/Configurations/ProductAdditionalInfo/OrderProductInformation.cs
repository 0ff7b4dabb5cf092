/*
 * Base for product information entries: a fixed pair of display text and value, set only through
 * the internal constructor, so only code in this assembly creates entries.
 */
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    public abstract class OrderProductInformation
    {
        internal OrderProductInformation(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; private set; }

        public string Value { get; private set; }
    }
}
