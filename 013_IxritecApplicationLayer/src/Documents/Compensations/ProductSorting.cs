/*
 * Sort orders for compensation products, in ascending and descending pairs starting from 0.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public enum ProductSorting
    {
        /// <summary>
        /// Each ascending member is even and its descending partner is the next odd value; for
        /// example, ProductIdAscending is 2 and ProductIdDescending is 3.
        /// </summary>
        ProductNameAscending = 0,
        ProductNameDescending,
        ProductIdAscending,
        ProductIdDescending,
        ProductSequenceNumberAscending,
        ProductSequenceNumberDescending,
        ProductListingSequenceNumberAscending,
        ProductListingSequenceNumberDescending,
        ProductPowerSequenceNumberAscending,
        ProductPowerSequenceNumberDescending
    }
}
