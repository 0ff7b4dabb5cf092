/*
 * Flag type registered as "OutOfStock": the flag's active state is the business-layer product's
 * IsOutOfStock value.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class OutOfStockType : ProductFlagsType
    {
        #region Constructors

        internal OutOfStockType()
            : base("OutOfStock")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            // Stock state is read straight from the product; nothing is taken from the draft,
            // customer or session.
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.OutOfStock, orderProduct.BlProduct.IsOutOfStock, productFlagsXmlData.Color);
        }

        #endregion
    }
}
