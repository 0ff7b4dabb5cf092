/*
 * Flag type registered as "CampaignProduct-AnyPeriod": active when the business-layer product is
 * in a valid campaign for the order customer in CampaignPeriod.Any, as checked for the current
 * session user.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class CampaignProductAnyPeriod : ProductFlagsType
    {
        #region Constructors

        internal CampaignProductAnyPeriod()
            : base("CampaignProduct-AnyPeriod")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            // The user is read from the application session singleton rather than from the order,
            // so this needs a current user to be set.
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.CampaignProductAnyPeriod, orderProduct.BlProduct.CheckIfIsInValidCampaignForCustomer(BusinessLayer.Campaigns.CampaignPeriod.Any, editableOrderDraft.BlOrder.Customer, ApplicationSessionContext.Instance.CurrentUser.BlUser), productFlagsXmlData.Color);
        }

        #endregion
    }
}
