/*
 * Recalculates one order by id, returning success with an error message out, and can cancel a
 * recalculation.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.ExternalPricing
{
    public interface IExternalPricingCalculator
    {
        bool RecalculateDocument(string orderInternalId, out string errorMessage);
        void CancelRecalculation();
    }
}
