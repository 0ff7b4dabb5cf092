/*
 * Applied percentage discount view adding the percentage and its amount for the ordered unit of
 * measure.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class AppliedPercentageDiscount : AppliedDiscount
    {
        private readonly BusinessLayer.Documents.Orders.AppliedPercentageDiscount _appliedPercentageDiscount;

        internal AppliedPercentageDiscount(BusinessLayer.Documents.Orders.AppliedPercentageDiscount appliedPercentageDiscount) : base(appliedPercentageDiscount)
        {
            _appliedPercentageDiscount = appliedPercentageDiscount;
        }

        /// <summary>
        /// The sign is flipped, so a stored -10 is exposed as 10; the ordered-UOM value below is
        /// not negated.
        /// </summary>
        public decimal PercentageDiscount => _appliedPercentageDiscount.PercentageDiscount * -1;

        public decimal DiscountValueForOrderedUOM => _appliedPercentageDiscount.DiscountValueForOrderedUOM;
    }
}
