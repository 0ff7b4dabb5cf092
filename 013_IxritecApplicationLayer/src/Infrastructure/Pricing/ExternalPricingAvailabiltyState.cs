namespace Ixritec.ApplicationLayer.Infrastructure.Pricing
{
    /// <summary>
    /// Enum with possible states of external pricing availability
    /// <br/> The arrangement of the types is meaningful for building a list of ExternalPricingState items
    /// </summary>
    public enum ExternalPricingAvailabiltyState
    {
        /// <summary>
        /// ErrorDll and FunctionalityUnavailable separate a failure of the component from the
        /// feature being absent. The order indexes the ExternalPricingState list.
        /// </summary>
        Available,
        ErrorDll,
        FunctionalityUnavailable,
        AnotherVersion
    }
}
