/// <summary>
/// Specification of Order item quantity status. Possible values are:
/// 1 - Confirmed
/// 2 - Delivered
/// 3 - Ordered
/// 4 - Shipped
/// 5 - Rejected
/// </summary>
namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Values 1 to 5 follow the header comment; 0 is not a defined member.
    /// </summary>
    public enum OrderItemQtyStatus
    {
        Confirmed = 1,
        Delivered = 2,
        Ordered = 3,
        Shipped = 4,
        Rejected = 5,
        D = 6,
        N = 7,
        R = 8,
        M = 9
    }
}
