/*
 * Sort key for final orders: creation date (0) or delivery date (1).
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum FinalOrderSorting
    {
        CreationDate,
        DeliveryDate
    }
}
