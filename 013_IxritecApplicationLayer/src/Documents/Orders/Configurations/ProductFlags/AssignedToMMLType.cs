/*
 * Flag type registered as "AssignedToMML": for an order product it reads the product's ST data and
 * asks whether the product is on the minimum must list of the order's customer, and that answer
 * becomes the flag's active state.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class AssignedToMMLType : ProductFlagsType
    {
        #region Constructors

        internal AssignedToMMLType()
            : base("AssignedToMML")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            ProductSTData productSTData = orderProduct.GetProductSTData();

            // The flag carries the PowerProduct type and the colour text from the XML flag entry.
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.PowerProduct, productSTData.BlProductSTData.CheckIfIsOnCustomerMinimumMustList(editableOrderDraft.BlOrder.Customer), productFlagsXmlData.Color);
        }

        #endregion
    }
}
