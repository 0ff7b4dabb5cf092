/*
 * Presents an automatic special-price discount over a business-layer definition. Type and Mode are
 * fixed to SpecialPrice and Automatic. The allowed-values flag and the price are read from the
 * wrapped object on each access, and the base class receives the same object for the shared
 * fields.
 */
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Discounts
{
    public class AutomaticSpecialPriceDiscountDefinition : DiscountDefinition
    {
        private readonly BusinessLayer.Discounts.AutomaticSpecialPriceDiscountDefinition _automaticSpecialPriceDiscountDefinition;

        internal AutomaticSpecialPriceDiscountDefinition(BusinessLayer.Discounts.AutomaticSpecialPriceDiscountDefinition automaticSpecialPriceDiscountDefinition)
            : base(automaticSpecialPriceDiscountDefinition)
        {
            _automaticSpecialPriceDiscountDefinition = automaticSpecialPriceDiscountDefinition;
        }

        public override Documents.Orders.DiscountType Type => Documents.Orders.DiscountType.SpecialPrice;

        public override bool HasSetOfAllowedValues =>
            _automaticSpecialPriceDiscountDefinition.HasSetOfAllowedValues;

        public override DiscountMode Mode => DiscountMode.Automatic;

        /// <summary>
        /// The attributes declare limits of 14 digits and 4 decimal places; a null from the wrapped
        /// definition passes through unchanged.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? SpecialPrice => _automaticSpecialPriceDiscountDefinition.SpecialPrice;
    }
}
