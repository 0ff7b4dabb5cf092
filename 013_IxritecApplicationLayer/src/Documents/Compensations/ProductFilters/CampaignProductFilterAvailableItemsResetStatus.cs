/*
 * Internal result of resetting a campaign filter's available items, which tells plain changes
 * apart from changes to or from empty.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    internal enum CampaignProductFilterAvailableItemsResetStatus
    {
        NotChanged,
        Changed,
        ChangedToEmpty,
        ChangedFromEmpty
    }
}
