/*
 * Here Campaign is 1 and Rejected is 2, the reverse of OrderItemType.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum OrderProductItemType
    {
        Standard = 0,
        Campaign = 1,
        Rejected = 2
    }
}
