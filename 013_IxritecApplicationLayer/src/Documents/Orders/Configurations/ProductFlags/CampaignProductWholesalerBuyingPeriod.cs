/*
 * Flag type registered as "CampaignProduct-WholesalerBuyingPeriod": active when the business-layer
 * product is in a valid campaign for the order customer during CampaignPeriod.WholesalerBuying, as
 * checked for the current session user.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class CampaignProductWholesalerBuyingPeriod : ProductFlagsType
    {
        #region Constructors

        internal CampaignProductWholesalerBuyingPeriod()
            : base("CampaignProduct-WholesalerBuyingPeriod")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            // The user is read from the application session singleton and not from the order, so a
            // current user must be set before this runs.
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.CampaignProductWholesalerBuyingPeriod, orderProduct.BlProduct.CheckIfIsInValidCampaignForCustomer(BusinessLayer.Campaigns.CampaignPeriod.WholesalerBuying, editableOrderDraft.BlOrder.Customer, ApplicationSessionContext.Instance.CurrentUser.BlUser), productFlagsXmlData.Color);
        }

        #endregion
    }
}
