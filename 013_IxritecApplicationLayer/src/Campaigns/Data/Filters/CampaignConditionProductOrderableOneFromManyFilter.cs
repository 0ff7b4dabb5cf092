/*
 * Offers a two-choice filter over campaign condition products. Orderable calls the builder's
 * orderable-only method with the draft's business-layer order, and All leaves the builder
 * unchanged. The base class receives the filter type, the list of the two values, an activity test
 * and a default of All. ExecuteFunction exposes ExecuteSetFilter so the base can invoke it with a
 * builder and the chosen value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public class CampaignConditionProductOrderableOneFromManyFilter : CampaignProductOneFromManyFilter<
        CampaignProductOrderableFilterValueType,
        CampaignConditionProductCollectionFilterBuilder>
    {
        /// <summary>
        /// Draft whose business-layer order is handed to the builder when Orderable is chosen.
        /// </summary>
        private readonly EditableOrderDraft _editableOrderDraft;
        
        internal CampaignConditionProductOrderableOneFromManyFilter(EditableOrderDraft editableOrderDraft,
            CampaignProductOrderableFilterValueType defaultValue = CampaignProductOrderableFilterValueType.All) :
            base(CampaignProductFilterType.OrderableConditionProducts,
                new List<CampaignProductOrderableFilterValueType>
                {
                    CampaignProductOrderableFilterValueType.Orderable, CampaignProductOrderableFilterValueType.All
                }, GetIsActive, defaultValue)
        {
            _editableOrderDraft = editableOrderDraft;
        }
        
        /// <summary>
        /// Availability depends only on whether AvailableValues has any entry, not on what the
        /// order draft contains.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();
        
        public override Func<CampaignConditionProductCollectionFilterBuilder, CampaignProductOrderableFilterValueType, Task>
            ExecuteFunction => ExecuteSetFilter;
        
        private Task ExecuteSetFilter(CampaignConditionProductCollectionFilterBuilder filter,
            CampaignProductOrderableFilterValueType itemValue)
        {
            switch (itemValue)
            {
                case CampaignProductOrderableFilterValueType.Orderable:
                    filter.FilterOnlyOrderableCampaignconditionProducts(_editableOrderDraft.BlOrderDraft);
                    break;
                // All adds no condition, so every condition product stays in the result.
                case CampaignProductOrderableFilterValueType.All:
                    break;
            }
            
            // Nothing is awaited; a completed task satisfies the Task-returning signature.
            return Task.FromResult(0);
        }
        
        /// <summary>
        /// Only Orderable counts as active, so the default All reads as the filter being off.
        /// </summary>
        private static bool GetIsActive(CampaignProductOrderableFilterValueType value)
        {
            return value == CampaignProductOrderableFilterValueType.Orderable;
        }
    }
}
