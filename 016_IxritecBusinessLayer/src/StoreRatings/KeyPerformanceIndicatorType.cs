/*
 * Built-in Kpi kinds plus Custom, implicitly valued 0 to 6, so member order fixes the values.
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    public enum KeyPerformanceIndicatorType // Ensure matches KeyPerformanceIndicatorCore.KeyPerformanceIndicatorCoreType
    {
        DistributionOfProducts,
        OutOfStock,
        ProductFacings,
        ShareOfShelf,
        DistributionOfPowerProducts,
        SecondaryLocations,
        Custom
    }
}
