/*
 * Offers a one-from-many product filter over customer campaigns that intersect the order's
 * delivery date within one period. The choices are an All entry followed by one entry per
 * campaign. ResetAvaliableItems rebuilds the list after the draft changes, classifies the
 * difference by campaign ids and by the last seen delivery date, then clears or replaces the
 * selected value and raises change events. Without a delivery date the list is empty and
 * ExecuteSetFilter throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;

    public class CampaignProductFilter : OrderProductOneFromManyFilter<CampaignFilterValue>
    {
        private readonly OrderDraft _orderDraft;
        private readonly CampaignPeriod _campaignPeriod;
        /// <summary>
        /// Delivery date seen at construction or at the last reset, compared by the next reset.
        /// </summary>
        private DateTime? _lastDeliveryDate;

        internal CampaignProductFilter(OrderDraft order, CampaignPeriod campaignPeriod)
            : base(OrderProductFilterType.Campaign, GetAvailableValues(order, campaignPeriod), GetIsActive, ExecuteSetFilter)
        {
            _orderDraft = order;
            _campaignPeriod = campaignPeriod;
            _lastDeliveryDate = _orderDraft.DeliveryDate;
        }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        internal ResetCampaignProductFilterResult ResetAvaliableItems()
        {
            // Captured before AvailableValues is replaced, because GetAvailableCampaignIds reads
            // whatever list is current.
            var previousAvailableCampaignIds = GetAvailableCampaignIds();

            AvailableValues = GetAvailableValues(_orderDraft, _campaignPeriod);

            var currentAvailableCampaignIds = GetAvailableCampaignIds();

            var itemsResetStatus = CompareItems(previousAvailableCampaignIds, currentAvailableCampaignIds);

            // Equal id sets with at least one campaign can still mask a delivery date appearing or
            // disappearing, so the status is refined from the date change.
            if (itemsResetStatus == CampaignProductFilterAvailableItemsResetStatus.NotChanged && currentAvailableCampaignIds.Count > 0)
            {
                if (!(_lastDeliveryDate == null && _orderDraft.DeliveryDate == null))
                {
                    if (_lastDeliveryDate == null && _orderDraft.DeliveryDate != null)
                    {
                        itemsResetStatus = CampaignProductFilterAvailableItemsResetStatus.ChangedFromEmpty;
                    }
                    else
                    {
                        if (_lastDeliveryDate != null && _orderDraft.DeliveryDate == null)
                        {
                            itemsResetStatus = CampaignProductFilterAvailableItemsResetStatus.ChangedToEmpty;
                        }
                    }
                }
            }

            // Updated after the comparison so that the next reset measures against this date.
            _lastDeliveryDate = _orderDraft.DeliveryDate;

            bool valueWasReset = false;

            // Check if value needs to be reset
            if (Value != null)
            {
                // The "All" value is cleared only when nothing is left; any other change is still
                // reported as a reset, and the value is replaced by the current "All" entry.
                if (Value.Type == CampaignFilterType.All)
                {
                    // Any status other than NotChanged counts as a reset of the All value, even
                    // when All stays selectable.
                    valueWasReset = itemsResetStatus != CampaignProductFilterAvailableItemsResetStatus.NotChanged;

                    if (itemsResetStatus == CampaignProductFilterAvailableItemsResetStatus.ChangedToEmpty)
                    {
                        // All items are not longer available so property has to be reset.
                        Value = null;
                        RaiseValueChanged();
                    }
                    else if (valueWasReset)
                    {
                        // Takes the All entry from the new list, which carries the freshly loaded
                        // Campaigns. Every status reaching this line leaves a non-empty id set,
                        // and any non-empty list built here starts with an All entry, so First
                        // finds one.
                        Value = AvailableValues.First(v => v.Type == CampaignFilterType.All);
                        RaiseValueChanged();
                    }
                }
                else
                {
                    // A specific campaign survives while its internal id is still available,
                    // however the rest of the list changed; for example, selected id 5 survives
                    // going from {5, 8} to {5, 9}.
                    valueWasReset = !currentAvailableCampaignIds.Contains(Value.Campaign.BlCampaign.CampaignInternalId);

                    // Current value does not exist any more so it has to be reset.
                    if (valueWasReset)
                    {
                        Value = null;
                        RaiseValueChanged();
                    }
                }
            }

            // Listeners of the available values are notified only for a real change, after any
            // value change has already been raised.
            if (itemsResetStatus != CampaignProductFilterAvailableItemsResetStatus.NotChanged)
            {
                RaiseAvailableValuesChanged();
            }

            return new ResetCampaignProductFilterResult(valueWasReset, itemsResetStatus);
        }

        /// <summary>
        /// Applies the chosen entry using the delivery date, which must be set because entries
        /// exist only for dated drafts.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, OrderDraft order, CampaignFilterValue campaignFilterValue)
        {
            if (!order.DeliveryDate.HasValue)
            {
                throw new InvalidOperationException();
            }

            if (campaignFilterValue.Type == CampaignFilterType.All)
            {
                // All narrows to campaigns valid on the delivery date in the entry's period, then
                // to the customer campaigns captured in the entry.
                filter.FilterProductsInCampaignsWithSpecificDate(order.DeliveryDate.Value, campaignFilterValue.Period);
                filter.FilterProductsFromCampaings(campaignFilterValue.Campaigns);
            }
            else
            {
                // A single campaign is checked against the delivery date and the entry's period.
                filter.FilterProductsInCampaignWithSpecificDate(campaignFilterValue.Campaign.BlCampaign, order.DeliveryDate.Value, campaignFilterValue.Period);
            }

            return Task.FromResult(0);
        }

        private static bool GetIsActive(CampaignFilterValue campaign)
        {
            return campaign != null;
        }

        /// <summary>
        /// Returns an empty list when there is no delivery date or no campaign matches. Example:
        /// two matching campaigns give three entries, All followed by two campaign entries, all
        /// sharing one loaded collection.
        /// </summary>
        private static List<CampaignFilterValue> GetAvailableValues(OrderDraft order, CampaignPeriod campaignPeriod)
        {
            var result = new List<CampaignFilterValue>();

            if (order.DeliveryDate.HasValue)
            {
                var builder = new CampaignCollectionFilterBuilder();

                // Campaigns are fetched for the customer and the current session user.
                var customerCampaigns = order.Customer.GetCampaigns(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                // Start and end are both the delivery date, so a campaign matches when its period
                // covers that one day.
                builder.FilterCampaignsWherePeriodIntersects(new[] { campaignPeriod }, order.DeliveryDate.Value, order.DeliveryDate.Value);

                customerCampaigns.LoadItems(builder);

                if (customerCampaigns.Count > 0)
                {
                    result.Add(new CampaignFilterValue(null, CampaignFilterType.All, campaignPeriod, customerCampaigns));

                    foreach (var campaing in customerCampaigns)
                    {
                        result.Add(new CampaignFilterValue(new Ixritec.ApplicationLayer.Campaigns.Campaign(campaing), CampaignFilterType.Campaign, campaignPeriod, customerCampaigns));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The All entry has a null Campaign and adds nothing; a set keeps each id once.
        /// </summary>
        private HashSet<int> GetAvailableCampaignIds()
        {
            var availableCampaignIds = new HashSet<int>();

            foreach (var filterValue in AvailableValues)
            {
                if (filterValue.Campaign != null)
                {
                    availableCampaignIds.Add(filterValue.Campaign.BlCampaign.CampaignInternalId);
                }
            }

            return availableCampaignIds;
        }

        /// <summary>
        /// Equal counts give NotChanged unless some previous id is missing, which means the sets
        /// differ. Different counts give ChangedFromEmpty from empty, ChangedToEmpty to empty, and
        /// Changed otherwise. Examples: {1,2} to {1,3} is Changed, {} to {4} is ChangedFromEmpty,
        /// {} to {} is NotChanged.
        /// </summary>
        private CampaignProductFilterAvailableItemsResetStatus CompareItems(HashSet<int> previousAvailableCampaignIds,HashSet<int> currentAvailableCampaignIds)
        {
            CampaignProductFilterAvailableItemsResetStatus itemsResetStatus = CampaignProductFilterAvailableItemsResetStatus.Changed;

            // Check if new items are available.
            if (previousAvailableCampaignIds.Count == currentAvailableCampaignIds.Count)
            {
                itemsResetStatus = CampaignProductFilterAvailableItemsResetStatus.NotChanged;

                foreach (int availableCampaignId in previousAvailableCampaignIds)
                {
                    if (!currentAvailableCampaignIds.Contains(availableCampaignId))
                    {
                        itemsResetStatus = CampaignProductFilterAvailableItemsResetStatus.Changed;
                        break;
                    }
                }
            }
            else if (previousAvailableCampaignIds.Count == 0 && currentAvailableCampaignIds.Count > 0)
            {
                itemsResetStatus = CampaignProductFilterAvailableItemsResetStatus.ChangedFromEmpty;
            }
            else if (previousAvailableCampaignIds.Count > 0 && currentAvailableCampaignIds.Count == 0)
            {
                itemsResetStatus = CampaignProductFilterAvailableItemsResetStatus.ChangedToEmpty;
            }
            return itemsResetStatus;
        }
    }
}
