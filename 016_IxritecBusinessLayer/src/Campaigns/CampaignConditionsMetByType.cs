/*
 * Whether campaign conditions must be met by all groups or by either group.
 */
namespace Ixritec.BusinessLayer.Campaigns
{
    public enum CampaignConditionsMetByType
    {
        AllGroups = 0,
        EitherGroup = 1
    }
}
