/*
 * Splits order statistics into named product categories and an Other bucket.
 */
namespace Ixritec.ApplicationLayer.Statistics
{
    public enum TypeOfOrderProductCategoryStatistics
    {
        OrderProductCategory,
        Other
    }
}
