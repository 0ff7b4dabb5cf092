/*
 * Product filter kinds for compensated products.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public enum CompensatedProductFilterType
    {
        CategoryHierarchy,
        BrandHierarchy,
        /// <summary>
        /// After CategoryHierarchy (0) and BrandHierarchy (1), Codelist1 to Codelist12 take values
        /// 2 to 13, and CustomerListing follows at 14.
        /// </summary>
        Codelist1,
        Codelist2,
        Codelist3,
        Codelist4,
        Codelist5,
        Codelist6,
        Codelist7,
        Codelist8,
        Codelist9,
        Codelist10,
        Codelist11,
        Codelist12,
        CustomerListing,
        PowerProducts,
        Campaign,
        Highlighted,
        NewProduct,
        ValidationItem,
        Returnables
    }
}
