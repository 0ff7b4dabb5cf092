namespace Ixritec.ApplicationLayer.ShelfAudits
{
    /// <summary>
    /// KPI written in pluralis (plural = more than one) are Observations+Measurements
    /// Target and KPI KpiCalculationType are identical (except OutOfStock)
    /// </summary>
    public enum KeyPerformanceIndicatorType
    {
        /// <summary>
        /// The trailing comments give each KPI's value kind; only Facings is a whole count.
        /// </summary>
        ShareOfShelf, // Percent
        Facings, // Integer Value Number
        OutOfStock, // Percent
        Distribution // Percent
    }
}
