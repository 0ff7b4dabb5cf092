/*
 * Presents a manual value discount with a free value inside a range. Type and Mode are fixed to
 * ValueDiscount and Manual, the allowed-values flag reads through, and the range wrapper is built
 * once in the constructor.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Discounts
{
    public class ManualValueDiscountDefinition : DiscountDefinition
    {
        private readonly BusinessLayer.Discounts.ManualValueDiscountDefinition _manualValueDiscountDefinition;

        internal ManualValueDiscountDefinition(BusinessLayer.Discounts.ManualValueDiscountDefinition manualValueDiscountDefinition)
            : base(manualValueDiscountDefinition)
        {
            _manualValueDiscountDefinition = manualValueDiscountDefinition;
            // Passes false here, as the special-price variant does.
            MinMaxRange = new DecimalRange(_manualValueDiscountDefinition.MinMaxRange, false);
        }

        public override Documents.Orders.DiscountType Type => Documents.Orders.DiscountType.ValueDiscount;

        public override bool HasSetOfAllowedValues =>
            _manualValueDiscountDefinition.HasSetOfAllowedValues;

        public override DiscountMode Mode => DiscountMode.Manual;

        public DecimalRange MinMaxRange { get; private set; }
    }
}
