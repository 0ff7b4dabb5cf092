/*
 * Builds the product-group presenters for one campaign's detail screen and applies that screen's
 * product filters to them. GetAvailableProductFiltersAsync offers the filters, seeds them from the
 * saved CampaignProductFilterSettings for CampaignDetailProducts, and caches the result.
 * SetProductFilterInternalAsync folds a filter set into one
 * CampaignProductCollectionFilterBuilder. GetCampaignProductGroupsAsync builds that builder once
 * before its first load and gives it to each group without events. SetProductFiltersAsync saves
 * the orderable choice, rebuilds the builder and pushes it to already loaded groups with change
 * events.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Campaigns
{
    using Data.Filters;

    public class CampaignProductPresenter
    {
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly BusinessLayer.Campaigns.Campaign _campaign;
        /// <summary>
        /// Set by GetCampaignProductGroupsAsync; until then SetProductFiltersAsync has no groups to
        /// update.
        /// </summary>
        private List<CampaignProductGroup> _campaignProductGroups;
        private BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder _filterBuilder;
        /// <summary>
        /// Guards InitProductFiltersIfNecessaryAsync so the initial filter set-up runs once per
        /// presenter.
        /// </summary>
        private bool _wasFilterSet;
        /// <summary>
        /// Last result of GetAvailableProductFiltersAsync, reused by the initial set-up so the
        /// filter instances already returned to the caller drive the first load.
        /// </summary>
        private CollectionPresenter<CampaignProductFilterBase> _currentGetFilters;

        internal CampaignProductPresenter(BusinessLayer.Campaigns.Campaign campaign, EditableOrderDraft editableOrderDraft)
        {
            _editableOrderDraft = editableOrderDraft;
            _campaign = campaign;
        }

        public async Task<CollectionPresenter<CampaignProductGroup>> GetCampaignProductGroupsAsync()
        {
            CollectionPresenter<CampaignProductGroup> result = null;
            await InitProductFiltersIfNecessaryAsync();
            await CustomTaskScheduler.Schedule(delegate
            {
                CampaignProductGroupCollection campaignProductGroups = _campaign.CampaignProductGroups;
                campaignProductGroups.LoadItems();
                // Replaced on every call, so SetProductFiltersAsync only reaches groups from the
                // latest load.
                _campaignProductGroups = new List<CampaignProductGroup>();
                foreach (BusinessLayer.Campaigns.CampaignProductGroup campaignProductGroup in campaignProductGroups)
                {
                    CampaignProductGroup campaignProductGroupPresenter =
                        CampaignProductGroup.Create(_campaign, _editableOrderDraft, campaignProductGroup);
                    // false: no change event is raised for groups that have only just been
                    // created.
                    campaignProductGroupPresenter.SetFilters(_filterBuilder, false);
                    _campaignProductGroups.Add(campaignProductGroupPresenter);
                }
                result = new CollectionPresenter<CampaignProductGroup>(_campaignProductGroups);
            });
            return result;
        }

        /// <summary>
        /// Recomputed by SetProductFilterInternalAsync: true when at least one filter reported
        /// itself active.
        /// </summary>
        public bool IsAnyFilterActive { get; set; }

        public async Task<CollectionPresenter<CampaignProductFilterBase>> GetAvailableProductFiltersAsync()
        {
            List<CampaignProductFilterBase> filters = new List<CampaignProductFilterBase>();
            // Without an order draft no filter is offered and the result is empty.
            if (_editableOrderDraft != null)
            {
                await CustomTaskScheduler.Schedule(delegate
                {
                    CampaignProductFilterSettingsValue settings =
                        CampaignProductFilterSettings.Instance.GetFilters(CampaignProductFilterScreenType
                            .CampaignDetailProducts);
                    // The saved OrderableValue becomes this filter's starting value, restoring the
                    // last choice stored for this screen.
                    filters.Add(new CampaignProductOrderableOneFromManyFilter(_editableOrderDraft, settings.OrderableValue));
                });
            }
            // Filters with no available items are dropped, so the returned set can be empty.
            CollectionPresenter<CampaignProductFilterBase> collectionPresenter = new CollectionPresenter<CampaignProductFilterBase>(filters.Where(x => x.HasAvailableItems).ToList());
            _currentGetFilters = collectionPresenter;
            return collectionPresenter;
        }

        public async Task SetProductFiltersAsync(IEnumerable<CampaignProductFilterBase> filters)
        {
            // With no order draft nothing is saved and the current filters are left unchanged.
            if (_editableOrderDraft != null)
            {
                CampaignProductFilterSettingsValue settingsValue = new CampaignProductFilterSettingsValue();
                // The orderable-products filter may be absent from the input, for example when it
                // had no available items.
                CampaignProductOrderableOneFromManyFilter orderableFilter = (CampaignProductOrderableOneFromManyFilter)filters.FirstOrDefault(x => x.Type == CampaignProductFilterType.OrderableProducts);
                if (orderableFilter != null)
                {
                    settingsValue.OrderableValue = orderableFilter.Value;
                    CampaignProductFilterSettings.Instance.SetFilters(CampaignProductFilterScreenType.CampaignDetailProducts, settingsValue);
                }
                // The builder is rebuilt from the whole input, not only the orderable filter,
                // before it is pushed to the groups with change events.
                await SetProductFilterInternalAsync(filters);
                if (_campaignProductGroups != null)
                {
                    foreach (CampaignProductGroup campaignProductGroup in _campaignProductGroups)
                    {
                        campaignProductGroup.SetFilters(_filterBuilder, true);
                    }
                }
            }
        }

        private async Task SetProductFilterInternalAsync(IEnumerable<CampaignProductFilterBase> campaignProductsFilters)
        {
            bool isAnyFilterActive = false;
            BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder filterBuilder = new BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder();
            if (campaignProductsFilters != null)
            {
                foreach (CampaignProductFilterBase campaignProductsFilter in campaignProductsFilters)
                {
                    // Each filter must be a
                    // CampaignProductFilter<CampaignProductCollectionFilterBuilder>, otherwise the
                    // cast throws InvalidCastException. Every filter is applied, even after one
                    // has reported itself active.
                    if (await SetProductFilter(filterBuilder, (CampaignProductFilter<BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder>)campaignProductsFilter))
                    {
                        isAnyFilterActive = true;
                    }
                }
            }
            // A null input leaves this false and stores an empty builder.
            IsAnyFilterActive = isAnyFilterActive;
            _filterBuilder = filterBuilder;
        }

        private async Task InitProductFiltersIfNecessaryAsync()
        {
            if (!_wasFilterSet)
            {
                // Reuses the cached filters when the caller already fetched them; otherwise
                // fetches them now, which also fills the cache.
                CollectionPresenter<CampaignProductFilterBase> filters = _currentGetFilters ?? await GetAvailableProductFiltersAsync();
                await SetProductFilterInternalAsync(filters);
                _wasFilterSet = true;
            }
        }

        private async Task<bool> SetProductFilter(BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder filterBuilder,
            CampaignProductFilter<BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder> productFilter)
        {
            return await productFilter.SetFilter(filterBuilder);
        }
    }
}
