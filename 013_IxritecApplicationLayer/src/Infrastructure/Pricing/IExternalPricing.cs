namespace Ixritec.ApplicationLayer.Infrastructure.Pricing
{
    /// <summary>
	/// Interface for providing an external repricing functionality execution control
	/// </summary>
	public interface IExternalPricing
    {
        /// <summary>
        /// Launches repricing operations
        /// </summary>
        /// <param name="pathToDatabase">Path to referenced database in which repricing operations are performed</param>
        /// <param name="key">Operation unique identificator</param>
        /// <param name="orderInternalId">Internal identificator of Order to recalculate</param>
        /// <param name="errorMessage">Message containing details in case of unsuccessful operation</param>
        /// <returns>True in case of successful results</returns>
        bool RecalculateDocument(string pathToDatabase, string key, string orderInternalId, out string errorMessage);

        /// <summary>
        /// Cancels repricing operations
        /// </summary>
        void CancelRecalculation();

        /// <summary>
        /// Checks external pricing service availability
        /// </summary>
        /// <returns>Availability State</returns>
        ExternalPricingAvailabiltyState ExternalPricingAvailablity();
    }
}
