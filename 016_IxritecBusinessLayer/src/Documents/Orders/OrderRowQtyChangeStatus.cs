/*
 * How a row's quantity changed: unchanged, increased, decreased, rejected, or a new row.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum OrderRowQtyChangeStatus
    {
        NotChange,
        Increase,
        Decrease,
        Rejected,
        NewRow
    }
}
