/*
 * What an order draft takes over: everything, or rows only, each with or without discounts.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum OrderDraftInitializationDataType
    {
        All,
        AllWithoutDiscounts,
        RowsOnlyWithDiscounts,
        RowsOnlyWithoutDiscounts,
    }
}
