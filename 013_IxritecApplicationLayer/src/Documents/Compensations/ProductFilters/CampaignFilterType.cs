/*
 * Campaign filter choices: All (0) or Campaign (1).
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public enum CampaignFilterType
    {
        All,
        Campaign
    }
}
