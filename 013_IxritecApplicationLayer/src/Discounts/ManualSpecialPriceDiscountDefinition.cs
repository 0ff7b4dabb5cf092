/*
 * Presents a manual special-price discount with a free value inside a range. Type and Mode are
 * fixed to SpecialPrice and Manual, the allowed-values flag reads through, and the range wrapper
 * is built once in the constructor.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Discounts
{
    public class ManualSpecialPriceDiscountDefinition : DiscountDefinition
    {
        private BusinessLayer.Discounts.ManualSpecialPriceDiscountDefinition _manualSpecialPriceDiscountDefinition;

        internal ManualSpecialPriceDiscountDefinition(BusinessLayer.Discounts.ManualSpecialPriceDiscountDefinition manualSpecialPriceDiscountDefinition)
            : base(manualSpecialPriceDiscountDefinition)
        {
            _manualSpecialPriceDiscountDefinition = manualSpecialPriceDiscountDefinition;
            // Passes false here, as the value variant does, while the percentage variant passes
            // true.
            MinMaxRange = new DecimalRange(_manualSpecialPriceDiscountDefinition.MinMaxRange, false);
        }

        public override Documents.Orders.DiscountType Type => Documents.Orders.DiscountType.SpecialPrice;

        public override bool HasSetOfAllowedValues =>
            _manualSpecialPriceDiscountDefinition.HasSetOfAllowedValues;

        public override DiscountMode Mode => DiscountMode.Manual;

        public DecimalRange MinMaxRange { get; private set; }
    }
}
