/*
 * Wraps one business-layer campaign product group for the UI and loads its products, scales and
 * scale condition group on CustomTaskScheduler. Behaviour depends on campaign type: a
 * Multiplicated campaign exposes MaximalQuantity and the group's own unit name and has no scales.
 * Any other type uses scales and takes its unit name from the first scale. A filter builder is
 * passed in through SetFilters and read by every later GetCampaignProductsAsync call. SetFilters
 * can also raise GroupProductsChanged on the UI context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns.Data.Filters;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class CampaignProductGroup : ICampaignProductItem
    {
        private readonly BusinessLayer.Campaigns.Campaign _campaign;
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly BusinessLayer.Campaigns.CampaignProductGroup _campaignProductGroup;
        /// <summary>
        /// Null until SetFilters is called, and GetCampaignProductsAsync then uses an empty builder
        /// instead.
        /// </summary>
        protected BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder _filterBuilder;
        /// <summary>
        /// Filled by GetScalesAsync on its first call and returned as-is afterwards.
        /// </summary>
        private CollectionPresenter<CampaignGroupScale> _scales;

        /// <summary>
        /// Raised only through RaiseProductsChangedEvents, which posts it to the UI context.
        /// </summary>
        public event EventHandler GroupProductsChanged;

        protected CampaignProductGroup(BusinessLayer.Campaigns.Campaign campaign, EditableOrderDraft editableOrderDraft,
            BusinessLayer.Campaigns.CampaignProductGroup campaignProductGroup)
        {
            _campaign = campaign;
            _editableOrderDraft = editableOrderDraft;
            _campaignProductGroup = campaignProductGroup;
            // For non-multiplicated campaigns the constructor loads the scale collection itself.
            // The factory Create is marked SchedulerInvocationRequired, and
            // CampaignProductPresenter calls it inside a scheduled delegate.
            UnitName = IsMultiplicatedCampaign(campaign) ? campaignProductGroup.UnitName : GetScaleUnitName(campaignProductGroup);
        }

        internal BusinessLayer.Campaigns.CampaignProductGroup BlCampaignProductGroup => _campaignProductGroup;

        public int CampaignProductGroupInternalId => _campaignProductGroup.CampaignProductGroupInternalId;

        public string Name => _campaignProductGroup.Name;

        /// <summary>
        /// Only multiplicated campaigns report a value; for any other type this is null whatever
        /// the group holds.
        /// </summary>
        public int? MaximalQuantity => !IsMultiplicatedCampaign() ? null : _campaignProductGroup.MaximalQuantity;

        public string UnitName { get; }

        /// <summary>
        /// Reloads the group's products on every call, applies the current filter builder and sorts
        /// by product name ascending. Each product is wrapped in a new CampaignProduct, so results
        /// returned earlier do not reflect later filter changes.
        /// </summary>
        public virtual async Task<CollectionPresenter<CampaignProduct>> GetCampaignProductsAsync()
        {
            CollectionPresenter<CampaignProduct> result = null;
            await CustomTaskScheduler.Schedule(delegate
            {
                List<CampaignProduct> list = new List<CampaignProduct>();
                BusinessLayer.Campaigns.CampaignProductCollection campaignProducts = _campaignProductGroup.CampaignProducts;
                BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder filters = _filterBuilder ?? new BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder();
                CampaignProductSortingBuilder sorting = new CampaignProductSortingBuilder();
                sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                campaignProducts.LoadItems(filters, sorting);
                foreach (BusinessLayer.Campaigns.CampaignProduct campaignProduct in campaignProducts)
                {
                    list.Add(new CampaignProduct(_editableOrderDraft, _campaignProductGroup, campaignProduct));
                }
                result = new CollectionPresenter<CampaignProduct>(list);
            });
            return result;
        }

        public async Task<CollectionPresenter<CampaignGroupScale>> GetScalesAsync()
        {
            // The empty presenter is stored before the await, so the load runs at most once per
            // instance. A multiplicated campaign keeps the empty list.
            if (_scales == null)
            {
                _scales = new CollectionPresenter<CampaignGroupScale>(new List<CampaignGroupScale>());
                if (!IsMultiplicatedCampaign())
                {
                    List<CampaignGroupScale> scales = new List<CampaignGroupScale>();
                    await CustomTaskScheduler.Schedule(delegate
                    {
                        CampaignGroupScaleCollection scaleCollection = _campaignProductGroup.Scales;
                        scaleCollection.LoadItems();
                        foreach (BusinessLayer.Campaigns.CampaignGroupScale scale in scaleCollection)
                        {
                            scales.Add(new CampaignGroupScale(scale));
                        }
                    });
                    _scales = new CollectionPresenter<CampaignGroupScale>(scales);
                }
            }
            return _scales;
        }

        /// <summary>
        /// Returns null for multiplicated campaigns; otherwise builds the condition group from the
        /// group's ScaleCampaignGroup on the scheduler.
        /// </summary>
        public async Task<CampaignConditionGroup> GetScaleCampaignGroupAsync()
        {
            CampaignConditionGroup result = null;
            if (!IsMultiplicatedCampaign())
            {
                await CustomTaskScheduler.Schedule(delegate
                {
                    BusinessLayer.Campaigns.CampaignConditionGroup scaleItemCampaignGroup = _campaignProductGroup.ScaleCampaignGroup;
                    result = CampaignConditionGroup.Create(_campaign, _editableOrderDraft, scaleItemCampaignGroup);
                });
            }
            return result;
        }

        /// <summary>
        /// Only stores the builder; products are not reloaded until the next
        /// GetCampaignProductsAsync call. CampaignProductPresenter passes false for newly created
        /// groups and true when it applies new filters.
        /// </summary>
        internal void SetFilters(BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder productCollectionFilterBuilder,
            bool withChangedEvents)
        {
            _filterBuilder = productCollectionFilterBuilder;
            if (withChangedEvents)
            {
                RaiseProductsChangedEvents();
            }
        }

        [SchedulerInvocationRequired]
        internal static CampaignProductGroup Create(BusinessLayer.Campaigns.Campaign campaign, EditableOrderDraft editableOrderDraft,
            BusinessLayer.Campaigns.CampaignProductGroup campaignProductGroup)
        {
            return new CampaignProductGroup(campaign, editableOrderDraft, campaignProductGroup);
        }

        protected void RaiseProductsChangedEvents()
        {
            // The handler is copied before posting, so the posted delegate calls the subscribers
            // present at raise time, even if subscriptions change before the UI context runs it.
            var handler = GroupProductsChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(delegate
                {
                    handler(this, EventArgs.Empty);
                });
            }
        }

        protected bool IsMultiplicatedCampaign()
        {
            return IsMultiplicatedCampaign(_campaign);
        }

        private static bool IsMultiplicatedCampaign(BusinessLayer.Campaigns.Campaign campaign)
        {
            return campaign.Type == BusinessLayer.Campaigns.CampaignType.Multiplicated;
        }

        private static string GetScaleUnitName(BusinessLayer.Campaigns.CampaignProductGroup campaignConditionGroup)
        {
            var scaleCollection = campaignConditionGroup.Scales;
            scaleCollection.LoadItems();
            // Unit name of the first loaded scale, or null when the group has no scales; the other
            // scales are not consulted.
            return scaleCollection.FirstOrDefault()?.UnitName;
        }
    }
}
