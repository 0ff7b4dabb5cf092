namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Settings
{
    /// <summary>
    /// MathRounding is fixed at 28, the maximum scale of decimal, so rounding to it keeps full
    /// precision.
    /// </summary>
    internal class PricingSettings
    {
        /// <summary>
        /// Discount calculation mode
        /// </summary>
        internal CalculateAndRoundDiscounts DiscountCalculationMode { get; set; }

        /// <summary>
        /// Vat round to
        /// </summary>
        internal RoundVATTo VatRounding { get; set; }

        /// <summary>
        /// Vat round as
        /// </summary>
        internal RoundVATAs VatCalculationMode { get; set; }

        /// <summary>
        /// Cent round for direct sales
        /// </summary>
        internal CentRoundingForPP CentsRoundingForDirectSale { get; set; }

        /// <summary>
        /// Cent rouding
        /// </summary>
        internal CentRounding CentsRounding { get; set; }

        /// <summary>
        /// Discounts rouding
        /// </summary>
        internal int DiscountsRounding { get; set; }

        /// <summary>
        /// End prices rouding
        /// </summary>
        internal int EndPricesRounding { get; set; }

        /// <summary>
        /// Product prices include VAT
        /// </summary>
        internal bool PricesIncludeVat { get; set; }

        /// <summary>
        /// Math rouding global setting
        /// </summary>
        internal int MathRounding => 28;

    }
}
