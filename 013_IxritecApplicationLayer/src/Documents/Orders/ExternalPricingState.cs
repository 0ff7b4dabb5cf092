/*
 * Run states of external pricing; None is 0, the default value.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum ExternalPricingState
    {
        None,
        Running,
        Canceling,
        FunctionalityUnavailable
    }
}
