/*
 * Product filter kinds for compensations; ValidationItem is the only one.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public enum CompensationProductFilterType
    {
        ValidationItem
    }
}
