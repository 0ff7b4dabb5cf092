namespace Ixritec.ApplicationLayer.StoreRatings
{
    /// <summary>
    /// KPI written in pluralis (plural = more than one) are Observations+Measurements
    /// Target and KPI KpiCalculationType are identical (except OutOfStock)
    /// </summary>
    public enum KeyPerformanceIndicatorBuiltInType
    {
        /// <summary>
        /// Trailing comments mark which types carry a target; OutOfStock alone has only a KPI.
        /// </summary>
        DistributionOfProducts, // KPI, Target
        /// <summary>
        /// The only built-in type without a target.
        /// </summary>
        OutOfStock, // KPI
        ProductFacings, // KPI, Target
        ShareOfShelf, // KPI, Target
        DistributionOfPowerProducts, // KPI, Target
        SecondaryLocations // KPI, Target
    }
}
