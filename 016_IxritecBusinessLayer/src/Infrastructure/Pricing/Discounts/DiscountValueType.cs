/*
 * How a discount value is expressed: percentage (0), relative or absolute.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts
{
    internal enum DiscountValueType
    {
        Percentage = 0,
        Relative,
        Absolute
    }
}
