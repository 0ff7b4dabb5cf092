/*
 * Applied value discount view adding the discount amount and its value calculated for the ordered
 * unit of measure.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class AppliedValueDiscount : AppliedDiscount
    {
        private readonly BusinessLayer.Documents.Orders.AppliedValueDiscount _appliedValueDiscount;

        internal AppliedValueDiscount(BusinessLayer.Documents.Orders.AppliedValueDiscount appliedValueDiscount) : base(appliedValueDiscount)
        {
            _appliedValueDiscount = appliedValueDiscount;
        }

        /// <summary>
        /// Negates the stored amount, so -5 shows as 5; the calculated value below is returned
        /// without negation.
        /// </summary>
        public decimal ValueDiscount => _appliedValueDiscount.ValueDiscount * -1;

        public decimal CalculatedValueDiscountForOrderedUOM => _appliedValueDiscount.CalculatedValueDiscountForOrderedUOM;
    }
}
