/*
 * Order states with explicit codes; Created is 0 here, while CompensationStatus uses 1 for
 * Created.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum OrderStatus
    {
        Created = 0,
        Cancelled = 1,
        Accepted = 2,
        Delivered = 3,
        Shipped = 4
    }
}
