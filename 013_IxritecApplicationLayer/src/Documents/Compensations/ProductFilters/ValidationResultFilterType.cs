/*
 * Filters products by validation result: warnings only, errors only, or either.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public enum ValidationResultFilterType
    {
        WarningsOnly,
        ErrorsOnly,
        WarningsOrErrors,
    }
}
