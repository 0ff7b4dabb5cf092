/*
 * Says how the available items of a campaign product filter changed after a reset, with separate
 * values for becoming empty and for no longer being empty.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    internal enum CampaignProductFilterAvailableItemsResetStatus
    {
        NotChanged,
        Changed,
        ChangedToEmpty,
        ChangedFromEmpty
    }
}
