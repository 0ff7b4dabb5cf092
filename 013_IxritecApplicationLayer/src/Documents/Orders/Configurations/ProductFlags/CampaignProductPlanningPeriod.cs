/*
 * Flag type registered as "CampaignProduct-PlanningPeriod": active when the business-layer product
 * is in a valid campaign for the order customer during CampaignPeriod.Planning, as checked for the
 * current session user.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class CampaignProductPlanningPeriod : ProductFlagsType
    {
        #region Constructors

        internal CampaignProductPlanningPeriod()
            : base("CampaignProduct-PlanningPeriod")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            // The customer comes from the order and the user from the session singleton, so both
            // must be available when flags are evaluated.
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.CampaignProductPlanningPeriod, orderProduct.BlProduct.CheckIfIsInValidCampaignForCustomer(BusinessLayer.Campaigns.CampaignPeriod.Planning, editableOrderDraft.BlOrder.Customer, ApplicationSessionContext.Instance.CurrentUser.BlUser), productFlagsXmlData.Color);
        }

        #endregion
    }
}
