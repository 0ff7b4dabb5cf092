/*
 * Kinds of manual-discount target; Item is the row-level kind.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    internal enum ManualDiscountPricingItemType
    {
        Header,
        Product,
        Item
    }
}
