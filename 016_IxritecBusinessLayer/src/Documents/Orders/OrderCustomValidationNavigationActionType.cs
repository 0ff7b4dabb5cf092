/*
 * Where a custom order validation navigates: nowhere, header overview, header discounts or rows.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum OrderCustomValidationNavigationActionType
    {
        None,
        OrderHeaderOverview,
        OrderHeaderDiscounts,
        OrderRows,
    }
}
