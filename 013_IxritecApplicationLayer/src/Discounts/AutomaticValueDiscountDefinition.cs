/*
 * Presents an automatic value discount over a business-layer definition. Type and Mode are fixed
 * to ValueDiscount and Automatic. The allowed-values flag and the discount value are read from the
 * wrapped object on each access, and the base class receives the same object for shared fields.
 */
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Discounts
{
    public class AutomaticValueDiscountDefinition : DiscountDefinition
    {
        private readonly BusinessLayer.Discounts.AutomaticValueDiscountDefinition _automaticValueDiscountDefinition;

        internal AutomaticValueDiscountDefinition(BusinessLayer.Discounts.AutomaticValueDiscountDefinition automaticValueDiscountDefinition)
            : base(automaticValueDiscountDefinition)
        {
            _automaticValueDiscountDefinition = automaticValueDiscountDefinition;
        }

        public override Documents.Orders.DiscountType Type => Documents.Orders.DiscountType.ValueDiscount;

        public override bool HasSetOfAllowedValues =>
            _automaticValueDiscountDefinition.HasSetOfAllowedValues;

        public override DiscountMode Mode => DiscountMode.Automatic;

        /// <summary>
        /// The attributes declare limits of 14 digits and 4 decimal places, the same as the
        /// special-price variant.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? ValueDiscount => _automaticValueDiscountDefinition.ValueDiscount;
    }
}
