/*
 * Label kinds for a listing filter item, with NotSpecified as the last.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public enum ListingFilterItemLabelType
    {
        AllListedProducts,
        ListedProductsOnly,
        ListingName,
        NotSpecified
    }
}
