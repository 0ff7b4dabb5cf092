/*
 * Adapts the application layer's IExternalPricing to the business layer's interface of the same
 * name by forwarding each call to the wrapped instance.
 */
using Ixritec.ApplicationLayer.Infrastructure.Pricing;

namespace Ixritec.ApplicationLayer.Core
{
    class ExternalPricing : BusinessLayer.Infrastructure.Pricing.IExternalPricing
    {
        private readonly IExternalPricing _externalPricing;

        internal ExternalPricing(IExternalPricing externalPricing)
        {
            _externalPricing = externalPricing;
        }

        public bool RecalculateDocument(string pathToDatabase, string key, string orderInternalId, out string errorMessage)
        {
            return _externalPricing.RecalculateDocument(pathToDatabase, key, orderInternalId, out errorMessage);
        }

        public void CancelRecalculation()
        {
            _externalPricing.CancelRecalculation();
        }

        public BusinessLayer.Infrastructure.Pricing.ExternalPricingAvailabiltyState ExternalPricingAvailablity()
        {
            // Converts the availability state by casting between the two enum types, so it relies
            // on both enums giving each state the same underlying value.
            return (BusinessLayer.Infrastructure.Pricing.ExternalPricingAvailabiltyState)_externalPricing.ExternalPricingAvailablity();
        }
    }
}
