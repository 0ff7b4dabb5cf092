/*
 * Wraps one built-in OrderProductSorting value as an IOrderProductSorting, fixed at construction.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class BuiltInOrderProductSorting : IOrderProductSorting
    {
        public BuiltInOrderProductSorting(OrderProductSorting sortingType)
        {
            SortingType = sortingType;
        }
        
        public OrderProductSorting SortingType { get; }
    }
}
