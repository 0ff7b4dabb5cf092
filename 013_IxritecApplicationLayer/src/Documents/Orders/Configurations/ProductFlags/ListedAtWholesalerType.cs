/*
 * Flag type registered as "ListedAtWholesaler": active when the draft has a wholesaler and the
 * business-layer product is listed at that wholesaler for the draft's sales team.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class ListedAtWholesalerType : ProductFlagsType
    {
        #region Constructors

        internal ListedAtWholesalerType()
            : base("ListedAtWholesaler")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            // Starts from an inactive flag, so a draft with no wholesaler still yields a flag
            // object with IsActive set to false.
            OrderProductBuiltInFlag orderProductFlag = new OrderProductBuiltInFlag(BuiltInProductFlagType.ListedAtWholesaler, false, productFlagsXmlData.Color);

            if (editableOrderDraft.BlOrderDraft.Wholesaler != null)
            {
                // Replaces the default only when a wholesaler exists, because the listing check
                // needs one to look at.
                orderProductFlag = new OrderProductBuiltInFlag(BuiltInProductFlagType.ListedAtWholesaler, orderProduct.BlProduct.CheckIfIsListedAtWholesaler(editableOrderDraft.BlOrderDraft.Wholesaler, new[] { editableOrderDraft.BlOrderDraft.SalesTeam }), productFlagsXmlData.Color);
            }

            return orderProductFlag;
        }

        #endregion 
    }
}
