/*
 * Whether a discount is automatic (0, the default) or manual (1).
 */
namespace Ixritec.BusinessLayer.Discounts
{
    public enum DiscountMode
    {
        Automatic,
        Manual
    }
}
