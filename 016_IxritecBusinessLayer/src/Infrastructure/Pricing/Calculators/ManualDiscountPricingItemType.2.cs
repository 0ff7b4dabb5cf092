/*
 * Target of a manual discount in pricing: header 0, item 1, product 2.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    internal enum ManualDiscountPricingItemType
    {
        Header = 0,
        Item,
        Product,
    }
}
