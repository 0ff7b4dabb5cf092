/*
 * Product filter that either shows all campaign products or only those orderable for a given order
 * draft. It offers exactly Orderable and All, starts at All unless told otherwise, and counts as
 * active only for Orderable. When applied, it asks the product filter builder to keep the
 * orderable products, passing the draft's business-layer order draft.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public class CampaignProductOrderableOneFromManyFilter : CampaignProductOneFromManyFilter<CampaignProductOrderableFilterValueType, CampaignProductCollectionFilterBuilder>
    {
        private readonly EditableOrderDraft _editableOrderDraft;
        internal CampaignProductOrderableOneFromManyFilter(EditableOrderDraft editableOrderDraft,
            CampaignProductOrderableFilterValueType defaultValue = CampaignProductOrderableFilterValueType.All)
            : base(CampaignProductFilterType.OrderableProducts, new List<CampaignProductOrderableFilterValueType>() { CampaignProductOrderableFilterValueType.Orderable, CampaignProductOrderableFilterValueType.All }, GetIsActive, defaultValue)
        {
            _editableOrderDraft = editableOrderDraft;
        }
        internal override bool HasAvailableItems => AvailableValues.Any();

        public override System.Func<CampaignProductCollectionFilterBuilder, CampaignProductOrderableFilterValueType, Task> ExecuteFunction => ExecuteSetFilter;

        private Task ExecuteSetFilter(CampaignProductCollectionFilterBuilder filter,
           CampaignProductOrderableFilterValueType itemValue)
        {
            // All adds no restriction. Any value other than Orderable also leaves the builder as
            // it was, though the base only calls this when the value is Orderable.
            switch (itemValue)
            {
                case CampaignProductOrderableFilterValueType.All:
                    break;
                case CampaignProductOrderableFilterValueType.Orderable:
                    filter.FilterOnlyOrderableCampaignProducts(_editableOrderDraft.BlOrderDraft);
                    break;
                default:
                    break;
            }
            // The work is synchronous, so an already completed task is returned.
            return Task.FromResult(0);
        }

        /// <summary>
        /// All counts as inactive, which keeps SetFilter from touching the builder for it.
        /// </summary>
        private static bool GetIsActive(CampaignProductOrderableFilterValueType value)
        {
            return value == CampaignProductOrderableFilterValueType.Orderable;
        }
    }
}
