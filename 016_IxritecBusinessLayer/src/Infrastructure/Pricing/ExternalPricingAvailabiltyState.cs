/*
 * Whether external pricing is available or failed on a DLL error or missing functionality.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing
{
    public enum ExternalPricingAvailabiltyState
    {
        Available,
        ErrorDll,
        FunctionalityUnavailable,
    }
}
