namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Order product discount type.
    /// </summary>
    public enum DiscountType
    {
        /// <summary>
        /// Percentage discount type.
        /// </summary>
        PercentageDiscount = 0,

        /// <summary>
        /// Value discount type.
        /// </summary>
        ValueDiscount,

        /// <summary>
        /// Special price type.
        /// </summary>
        SpecialPrice
    }
}
