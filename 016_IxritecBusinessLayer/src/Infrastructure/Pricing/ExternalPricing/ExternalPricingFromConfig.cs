/*
 * Adapts a calculator to the IExternalPricing interface. Both RecalculateDocument overloads ignore
 * the database path and the key and pass only the order id and error message to the calculator.
 * Cancellation is delegated too, and availability is always reported as Available without checking
 * the calculator.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.ExternalPricing
{
    internal class ExternalPricingFromConfig : IExternalPricing
    {
        private readonly IExternalPricingCalculator _externalPricingCalculator;

        internal ExternalPricingFromConfig(IExternalPricingCalculator externalPricingCalculator)
        {
            this._externalPricingCalculator = externalPricingCalculator;
        }

        public bool RecalculateDocument(string pathToDatabase, string orderInternalId, out string errorMessage)
        {
            return this._externalPricingCalculator.RecalculateDocument(orderInternalId, out errorMessage);
        }

        public bool RecalculateDocument(string pathToDatabase, string key, string orderInternalId, out string errorMessage)
        {
            return this._externalPricingCalculator.RecalculateDocument(orderInternalId, out errorMessage);
        }

        public void CancelRecalculation()
        {
            this._externalPricingCalculator.CancelRecalculation();
        }

        /// <summary>
        /// Constant result; no state of the calculator is checked.
        /// </summary>
        public ExternalPricingAvailabiltyState ExternalPricingAvailablity()
        {
            return ExternalPricingAvailabiltyState.Available;
        }
    }
}
