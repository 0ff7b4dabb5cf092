/*
 * Label kinds for a power product list filter item, in the same shape as the listing label kinds.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public enum PowerProductListFilterItemLabelType
    {
        AllPowerProducts,
        PowerProductsOnly,
        PowerProductListName,
        NotSpecified
    }
}
