namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts
{
    /// <summary>
    /// Values 2 and 3 are the manual discounts, declared last; do not renumber them.
    /// </summary>
    public enum DiscountIntType
    {
        SellPriceDiscount = 1,
        HeaderDiscount = 4,
        GroupDiscount = 5,
        Subtotals = 6,
        RoundingDifference = 7,
        AbsoluteManual = 2,
        RelativeManual = 3,
    }
}
