/*
 * Reasons adding to an order can fail; MaximalUsageHasBeenReached is the only member.
 */
namespace Ixritec.ApplicationLayer.Campaigns
{
    public enum AddToOrderValidationFailure
    {
        MaximalUsageHasBeenReached,
    }
}
