/*
 * Declares both the external pricing mode setting and the runtime state of external pricing.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum ExternalPricingMode
    {
        Off,
        Mandatory,
        Optional
    }

    public enum ExternalPricingState
    {
        Ready,
        Running,
        Canceling,
        ErrorDll,
        FunctionalityUnavailable,
        Off,
    }
}
