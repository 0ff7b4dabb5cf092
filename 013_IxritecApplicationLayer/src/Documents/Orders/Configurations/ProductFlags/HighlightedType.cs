/*
 * Flag type registered as "Highlighted": it fetches the order product's ST data and uses its
 * IsHighlighted value as the flag's active state.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class HighlightedType : ProductFlagsType
    {
        #region Constructors

        internal HighlightedType()
            : base("Highlighted")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            // Highlighting is read from ST data rather than from the business-layer product
            // itself, unlike flags such as Discontinued.
            ProductSTData productSTData = orderProduct.GetProductSTData();

            return new OrderProductBuiltInFlag(BuiltInProductFlagType.Highlighted, productSTData.IsHighlighted, productFlagsXmlData.Color);
        }

        #endregion
    }
}
