/*
 * Flag type registered as "CampaignProduct-InStorePeriod": active when the business-layer product
 * is in a valid campaign for the order customer during CampaignPeriod.InStore, as checked for the
 * current session user.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class CampaignProductInStorePeriod : ProductFlagsType
    {
        #region Constructors

        internal CampaignProductInStorePeriod()
            : base("CampaignProduct-InStorePeriod")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            // The campaign period argument is the only thing that separates this type from the
            // other campaign period flag types.
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.CampaignProductInStorePeriod, orderProduct.BlProduct.CheckIfIsInValidCampaignForCustomer(BusinessLayer.Campaigns.CampaignPeriod.InStore, editableOrderDraft.BlOrder.Customer, ApplicationSessionContext.Instance.CurrentUser.BlUser), productFlagsXmlData.Color);
        }

        #endregion
    }
}
