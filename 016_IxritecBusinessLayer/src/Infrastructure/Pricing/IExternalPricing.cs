/*
 * Entry point to external pricing: recalculates an order from a database path and key, cancels a
 * run, and reports availability.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing
{
    public interface IExternalPricing
    {
        bool RecalculateDocument(string pathToDatabase, string key, string orderInternalId, out string errorMessage);

        void CancelRecalculation();

        ExternalPricingAvailabiltyState ExternalPricingAvailablity();
    }
}
