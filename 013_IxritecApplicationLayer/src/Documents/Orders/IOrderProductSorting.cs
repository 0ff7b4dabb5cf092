/*
 * Exposes the chosen OrderProductSorting through SortingType.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public interface IOrderProductSorting
    {
        OrderProductSorting SortingType { get; }
    }
}
