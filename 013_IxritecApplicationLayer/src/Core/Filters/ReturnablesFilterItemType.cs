/*
 * Returnables filter choice: products that have returnables, or returnables only.
 */
namespace Ixritec.ApplicationLayer.Core.Filters
{
    public enum ReturnablesFilterItemType
    {
        ProductsWithReturnables,
        ReturnablesOnly
    }
}
