/*
 * Campaign validation failures: too many products, zero products, or budgets exceeded.
 */
namespace Ixritec.ApplicationLayer.Campaigns
{
    public enum CampaignValidationFailure
    {
        MoreCampaignProductsThanPossible,
        ZeroCampaignProducts,
        SomeBudgetsExceeded
    }
}
