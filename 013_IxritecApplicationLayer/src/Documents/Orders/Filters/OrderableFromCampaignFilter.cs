/*
 * Two-state product filter, Orderable or All, for campaign product lists. It starts at All, which
 * GetIsActive treats as inactive, so the base SetFilter skips it until Orderable is chosen.
 * ExecuteSetFilter then narrows the builder only when it is a campaign-condition or campaign
 * product builder; any other builder is left unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns.Data.Filters;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;

    /// <summary>
    /// OrderableFromCampaignFilter
    /// </summary>
    public class OrderableFromCampaignFilter : OrderProductOneFromManyFilter<CampaignProductOrderableFilterValueType>
    {
        private readonly EditableOrderDraft _editableOrderDraft;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editableOrderDraft">editableOrderDraft</param>
        internal OrderableFromCampaignFilter(EditableOrderDraft editableOrderDraft)
            : base(OrderProductFilterType.OrderableFromCampaign,
                GetAvailableValues(), GetIsActive, ExecuteSetFilter)
        {
            _editableOrderDraft = editableOrderDraft;
            // A new filter is therefore inactive and restricts nothing until Value becomes
            // Orderable.
            Value = CampaignProductOrderableFilterValueType.All;
        }

        /// <summary>
        /// returns true if filter has available items
        /// if its AvailableValues.Lenght 0 
        /// return false
        /// </summary>
        internal override bool HasAvailableItems
        {
            // True with the two values from GetAvailableValues, unless AvailableValues is replaced
            // through its internal setter.
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Only Orderable activates the filter; All means no restriction.
        /// </summary>
        private static bool GetIsActive(CampaignProductOrderableFilterValueType value)
        {
            return value == CampaignProductOrderableFilterValueType.Orderable;
        }

        /// <summary>
        /// Restricts campaign or campaign condition products to the orderable ones
        /// when the value is Orderable
        /// </summary>
        /// <param name="filterBuilder">filterBuilder</param>
        /// <param name="order">order</param>
        /// <param name="campaignProductOrderableFilterValueType">campaignProductOrderableFilterValueType</param>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filterBuilder, OrderDraft order, CampaignProductOrderableFilterValueType campaignProductOrderableFilterValueType)
        {
            // Repeats the activity check, so the method does nothing for All even when called
            // directly.
            if (campaignProductOrderableFilterValueType == CampaignProductOrderableFilterValueType.Orderable)
            {
                // The condition builder is tested first, so a builder matching both type tests
                // gets the condition method.
                if (filterBuilder is CampaignConditionProductCollectionFilterBuilder campaignConditionProductCollectionFilterBuilder)
                {
                    campaignConditionProductCollectionFilterBuilder.
                        FilterOnlyOrderableCampaignconditionProducts(order);
                }
                else if (filterBuilder is CampaignProductCollectionFilterBuilder campaignProductCollectionFilterBuilder)
                {
                    campaignProductCollectionFilterBuilder.
                        FilterOnlyOrderableCampaignProducts(order);
                }
            }
            
            // Reached for every value and builder type; nothing here awaits, so a completed task
            // is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        ///returns product available Values (enum CampaignProductOrderableFilterValueType)
        /// </summary>
        private static IEnumerable<CampaignProductOrderableFilterValueType> GetAvailableValues()
        {
            // A new list on each call, with Orderable first.
            return new List<CampaignProductOrderableFilterValueType>
            {
                CampaignProductOrderableFilterValueType.Orderable,
                CampaignProductOrderableFilterValueType.All
            };
        }
    }
}
