namespace Ixritec.ApplicationLayer.Discounts
{
    /// <summary>
    /// Explicit values 0 and 1 keep stored numbers stable.
    /// </summary>
    public enum DiscountMode
    {
        /// <summary>
        /// Automatic mode.
        /// </summary>
        Automatic = 0,

        /// <summary>
        /// Manual mode.
        /// </summary>
        Manual = 1,
    }
}
