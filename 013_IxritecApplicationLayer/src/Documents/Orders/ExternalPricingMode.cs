namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Off is the explicit zero default.
    /// </summary>
    public enum ExternalPricingMode
    {
        /// <summary>
        /// External pricing mode is off.
        /// </summary>
        Off = 0,

        /// <summary>
        /// External pricing mode is mandatory.
        /// </summary>
        Mandatory,

        /// <summary>
        /// External pricing mode is optional.
        /// </summary>
        Optional
    }
}
