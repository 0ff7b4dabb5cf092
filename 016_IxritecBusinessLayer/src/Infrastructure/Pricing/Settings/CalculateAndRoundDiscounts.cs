/*
 * Level for discount calculation and rounding: UNIT (0, the default), ROW or ROWMINUNIT.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Settings
{
    internal enum CalculateAndRoundDiscounts
    {
        UNIT = 0,
        ROW,
        ROWMINUNIT
    }
}
