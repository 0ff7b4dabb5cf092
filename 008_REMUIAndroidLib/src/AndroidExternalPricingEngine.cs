using Ixritec.ApplicationLayer.Infrastructure.Pricing;

namespace REMUI.Android.Lib
{
    internal class AndroidExternalPricingEngine : IExternalPricing
    {
        public bool RecalculateDocument(string pathToDatabase, string key, string orderInternalId,
                                        out string errorMessage)
        {
            throw new System.NotSupportedException();
        }

        public void CancelRecalculation()
        {
            throw new System.NotSupportedException();
        }

        public ExternalPricingAvailabiltyState ExternalPricingAvailablity()
        {
            // Unlike the other two members, this one returns a value instead of throwing.
            return ExternalPricingAvailabiltyState.AnotherVersion;
        }
    }
}
