/*
 * Flag type registered as "Discontinued": its active state is the business-layer product's
 * IsDiscontinued value, with no customer, draft or user involved.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class DiscontinuedType : ProductFlagsType
    {
        #region Constructors

        internal DiscontinuedType()
            : base("Discontinued")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            // The colour text comes from the XML flag entry and is parsed into an enum value by
            // the flag base class.
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.Discontinued, orderProduct.BlProduct.IsDiscontinued, productFlagsXmlData.Color);
        }

        #endregion
    }
}
