namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    /// <summary>
    /// Common custom kpi exception collector
    /// </summary>
    internal abstract class CustomKpiExceptionCollector : KpiExceptionCollector
    {
        /// <summary>
        /// Configuration parameters for exception cutomization
        /// </summary>
        protected readonly XmlCustomizationExceptionParameters Parameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomKpiExceptionCollector" /> class.
        /// </summary>
        /// <param name="parameters">configuration parameters for exception cutomization</param>
        protected CustomKpiExceptionCollector(XmlCustomizationExceptionParameters parameters)
        {
            // Custom collectors take their statement, field names and messages from this
            // configuration, stored as given.
            Parameters = parameters;
        }
    }
}
