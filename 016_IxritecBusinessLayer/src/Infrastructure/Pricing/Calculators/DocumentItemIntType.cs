/*
 * Pricing item kinds coded 0 to 4; Compensation is 3 and Compensated is 4, unlike
 * CompensationItemType.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    internal enum DocumentItemIntType
    {
        OrderStandard = 0,
        OrderCampaign = 1,
        OrderCondition = 2,
        Compensation = 3,
        Compensated = 4,
    }
}
