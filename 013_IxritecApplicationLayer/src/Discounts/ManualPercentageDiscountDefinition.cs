/*
 * Presents a manual percentage discount with a free value inside a range. Type and Mode are fixed
 * to PercentageDiscount and Manual, the allowed-values flag reads through, and the range wrapper
 * is built once in the constructor.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Discounts
{
    public class ManualPercentageDiscountDefinition : DiscountDefinition
    {
        private readonly BusinessLayer.Discounts.ManualPercentageDiscountDefinition _manualPercentageDiscountDefinition;

        internal ManualPercentageDiscountDefinition(BusinessLayer.Discounts.ManualPercentageDiscountDefinition manualPercentageDiscountDefinition)
            : base(manualPercentageDiscountDefinition)
        {
            _manualPercentageDiscountDefinition = manualPercentageDiscountDefinition;
            // The percentage variant passes true here, while the special-price and value variants
            // pass false.
            MinMaxRange = new DecimalRange(_manualPercentageDiscountDefinition.MinMaxRange, true);
        }

        public override Documents.Orders.DiscountType Type => Documents.Orders.DiscountType.PercentageDiscount;

        public override bool HasSetOfAllowedValues =>
            _manualPercentageDiscountDefinition.HasSetOfAllowedValues;

        public override DiscountMode Mode => DiscountMode.Manual;

        public DecimalRange MinMaxRange { get; private set; }
    }
}
