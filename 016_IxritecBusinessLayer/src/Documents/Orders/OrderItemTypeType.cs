/*
 * Kinds of order item, from standard to campaign discount, numbered 0 to 5 in declaration order.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum OrderItemTypeType
    {
        Standard,
        CampaignProduct,
        CampaignConditionProduct,
        Pallet,
        CasedGoods,
        CampaignDiscount
    }
}
