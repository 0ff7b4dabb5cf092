/*
 * Flag type registered as "PromoProduct": it fetches the order product's ST data and uses its
 * IsPromo value as the flag's active state.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class PromoProductType : ProductFlagsType
    {
        #region Constructors

        internal PromoProductType()
            : base("PromoProduct")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            ProductSTData productSTData = orderProduct.GetProductSTData();

            // ST data is fetched on each call, as in the Highlighted and AssignedToMML flag types.
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.PromoProduct, productSTData.IsPromo, productFlagsXmlData.Color);
        }

        #endregion
    }
}
