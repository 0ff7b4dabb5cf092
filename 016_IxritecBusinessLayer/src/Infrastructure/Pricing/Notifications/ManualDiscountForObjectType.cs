/*
 * Manual discount owner: header 0, row 1, product 2, matching ManualDiscountPricingItemType values
 * with Row in place of Item.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Notifications
{
    internal enum ManualDiscountForObjectType
    {
        Header = 0,
        Row,
        Product
    }
}
