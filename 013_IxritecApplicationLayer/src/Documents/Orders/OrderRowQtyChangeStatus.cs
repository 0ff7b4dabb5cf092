/*
 * How an order row quantity changed, with NotChange as 0.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum OrderRowQtyChangeStatus
    {
        NotChange = 0,
        Increase,
        Decrease,
        Rejected
    }
}
