using BLBasicOrderItem = Ixritec.BusinessLayer.Documents.Orders.BasicOrderItem;
using BLOrderItem = Ixritec.BusinessLayer.Documents.Orders.OrderItem;
using BLCampaginOrderItem = Ixritec.BusinessLayer.Documents.Orders.CampaignOrderItem;
using BLCampaignConditionOrderItem = Ixritec.BusinessLayer.Documents.Orders.CampaignConditionOrderItem;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Standard is the explicit zero default.
    /// </summary>
    public enum OrderItemType
    {
        Standard = 0,
        Rejected,
        Campaign,
        CampaignCondition
    }
}
