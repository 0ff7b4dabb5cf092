/*
 * Immutable result of resetting a campaign product filter: whether its value changed and the reset
 * status of its available items.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    internal class ResetCampaignProductFilterResult
    {
        internal ResetCampaignProductFilterResult(bool isFilterValueChanged, CampaignProductFilterAvailableItemsResetStatus availableItemsResetStatus)
        {
            IsFilterValueChanged = isFilterValueChanged;
            AvailableItemsResetStatus = availableItemsResetStatus;
        }
        internal bool IsFilterValueChanged
        {
            get;
            // Private setters keep both values as the constructor set them.
            private set;
        }
        internal CampaignProductFilterAvailableItemsResetStatus AvailableItemsResetStatus
        {
            get;
            private set;
        }
    }
}
