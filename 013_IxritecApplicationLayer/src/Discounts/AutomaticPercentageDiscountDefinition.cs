/*
 * Presents an automatic percentage discount over a business-layer definition. Type and Mode are
 * fixed to PercentageDiscount and Automatic. The allowed-values flag and the percentage are read
 * from the wrapped object on each access, and the base class receives the same object for the
 * shared fields.
 */
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Discounts
{
    public class AutomaticPercentageDiscountDefinition : DiscountDefinition
    {
        private readonly BusinessLayer.Discounts.AutomaticPercentageDiscountDefinition _automaticPercentageDiscountDefinition;

        internal AutomaticPercentageDiscountDefinition(BusinessLayer.Discounts.AutomaticPercentageDiscountDefinition automaticPercentageDiscountDefinition)
            : base(automaticPercentageDiscountDefinition)
        {
            _automaticPercentageDiscountDefinition = automaticPercentageDiscountDefinition;
        }

        public override Documents.Orders.DiscountType Type => Documents.Orders.DiscountType.PercentageDiscount;

        public override bool HasSetOfAllowedValues =>
            _automaticPercentageDiscountDefinition.HasSetOfAllowedValues;

        public override DiscountMode Mode => DiscountMode.Automatic;

        /// <summary>
        /// The attributes declare limits of 5 digits and 2 decimal places; a null from the wrapped
        /// definition passes through unchanged.
        /// </summary>
        [MaxCountOfDigits(5)]
        [MaxCountOfDecimalPlaces(2)]
        public decimal? PercentageDiscount => _automaticPercentageDiscountDefinition.PercentageDiscount;
    }
}
