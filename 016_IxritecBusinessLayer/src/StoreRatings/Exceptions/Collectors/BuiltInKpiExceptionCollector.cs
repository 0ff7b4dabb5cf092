namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    /// <summary>
    /// Common built in kpi exception collector
    /// </summary>
    internal abstract class BuiltInKpiExceptionCollector : KpiExceptionCollector
    {
        /// <summary>
        /// Store rating for which exceptions will be collected
        /// </summary>
        protected readonly StoreRating StoreRating;

        /// <summary>
        /// Initializes a new instance of the <see cref="BuiltInKpiExceptionCollector" /> class.
        /// </summary>
        /// <param name="storeRating">store rating for which exceptions will be collected</param>
        protected BuiltInKpiExceptionCollector(StoreRating storeRating)
        {
            // Derived collectors read the customer, date, activity and user from this rating. It
            // is kept exactly as passed in, without a null check.
            this.StoreRating = storeRating;
        }
    }
}
