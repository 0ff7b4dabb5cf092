/*
 * Flag type registered as "CampaignConditionProduct-WizardAllowed". GetProductFlag passes the
 * order product and draft to a private check. That check builds a campaign filter on the product's
 * condition groups and on wizard permission, loads the draft's campaign collection with it and
 * reports whether anything was loaded. The returned boolean becomes the flag's active state.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class CampaignConditionProductWizardAllowedType : ProductFlagsType
    {
        #region Constructors

        internal CampaignConditionProductWizardAllowedType()
            : base("CampaignConditionProduct-WizardAllowed")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.CampaignConditionProductWizardAllowed, CheckIfIsCampaignConditionProductWithAllowedWizard(orderProduct, editableOrderDraft), productFlagsXmlData.Color);
        }

        #endregion

        #region Private Methods

        private bool CheckIfIsCampaignConditionProductWithAllowedWizard(OrderProduct orderProduct, EditableOrderDraft orderDraft)
        {
            CampaignCollectionFilterBuilder filterBuilder = new CampaignCollectionFilterBuilder();

            filterBuilder.FilterCampaignsWhereConditionGroupContainsProduct(orderProduct.BlProduct);
            filterBuilder.FilterCampaignsWhereCampaignWizardIsAllowed();

            CampaignCollection campaignCollection = orderDraft.BlOrderDraft.Campaigns;
            // LoadItems runs on every call of this method, using the builder set up above.
            campaignCollection.LoadItems(filterBuilder);

            // True as soon as the filtered load yields one or more campaigns; an empty result
            // gives an inactive flag.
            return campaignCollection.Count > 0;
        }

        #endregion
    }
}
