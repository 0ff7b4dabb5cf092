
/*
 * Order item kinds: Standard (0), Rejected (1), Campaign (2) and CampaignCondition (3).
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum OrderItemType
    {
        Standard = 0,
        Rejected,
        Campaign,
        CampaignCondition
    }
}
