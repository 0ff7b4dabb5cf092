/*
 * Whether an item is ordered, not ordered, or not applicable.
 */
namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
    public enum OrderedStatus
    {
        Ordered,
        NotOrdered,
        NotApplicable
    }
}
