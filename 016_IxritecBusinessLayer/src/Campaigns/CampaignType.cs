/*
 * Campaign kinds, values 0 to 2; Multiplicated is the default.
 */
namespace Ixritec.BusinessLayer.Campaigns
{
    public enum CampaignType
    {
        Multiplicated = 0,
        Scaled = 1,
        WizardCampaign = 2
    }
}
