/*
 * Applied special price view exposing the entered price and the price calculated for the ordered
 * unit of measure, both passed through unchanged.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class AppliedSpecialPrice : AppliedDiscount
    {
        private readonly BusinessLayer.Documents.Orders.AppliedSpecialPrice _appliedSpecialPrice;

        internal AppliedSpecialPrice(BusinessLayer.Documents.Orders.AppliedSpecialPrice appliedSpecialPrice) : base(appliedSpecialPrice)
        {
            _appliedSpecialPrice = appliedSpecialPrice;
        }

        public decimal SpecialPrice => _appliedSpecialPrice.SpecialPrice;

        public decimal CalculatedSpecialPriceForOrderedUOM => _appliedSpecialPrice.CalculatedSpecialPriceForOrderedUOM;
    }
}
