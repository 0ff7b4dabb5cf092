/*
 * Internal identifiers for the product filter screens in campaign detail and wizard.
 */
namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    internal enum CampaignProductFilterScreenType
    {
        CampaignDetailProducts,
        CampaignDetailConditionProducts,
        CampaignWizardConditionProducts,
        CampaignWizardProducts,
    }
}
