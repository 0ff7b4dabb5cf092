/*
 * Flag type registered as "NewProduct": the active state is the business-layer product's
 * IsNewProduct value, independent of the customer, draft and user.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class NewProductType : ProductFlagsType
    {
        #region Constructors

        internal NewProductType()
            : base("NewProduct")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            // The colour text from the XML entry is passed on unchanged; the flag base class turns
            // it into an enum value.
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.NewProduct, orderProduct.BlProduct.IsNewProduct, productFlagsXmlData.Color);
        }

        #endregion
    }
}
