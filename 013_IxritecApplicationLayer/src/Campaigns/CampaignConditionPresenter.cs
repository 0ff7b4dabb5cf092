/*
 * Lists a campaign's condition groups for an optional order draft, and gives every group the same
 * product filter and product-name sorting. Filters are built lazily: the first
 * GetCampaignConditionGroupsAsync call turns the filters last returned by
 * GetAvailableProductFiltersAsync (fetching them if needed) into a filter builder before any group
 * is created. SetProductFiltersAsync saves the orderable setting, rebuilds the builder and pushes
 * it to the groups already created, which then raise their products-changed event. Without an
 * order draft, no filters are offered and SetProductFiltersAsync changes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns.Data.Filters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// This is the AL layer of the ConditionPresenter, to be precise this is the presenter of the campaign's condition layer, which could list
    /// the ConditionProducts for the ConditionGroups and the (unit) MinimalQuantity of the products.
    /// 
    /// UX: CampaignConditionGroupsListPage (MM) -> CampaignConditionGroupsPage
    /// </summary>
    public class CampaignConditionPresenter
    {
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly Ixritec.BusinessLayer.Campaigns.Campaign _campaign;
        /// <summary>
        /// The filter list most recently handed out, kept so the first filter builder matches the
        /// filters the caller saw.
        /// </summary>
        private CollectionPresenter<CampaignProductFilterBase> _currentGetFilters;
        /// <summary>
        /// Set after the first filter builder is built; from then on,
        /// GetCampaignConditionGroupsAsync keeps the current _filterBuilder.
        /// </summary>
        private bool _wasFilterSet;
        private Ixritec.BusinessLayer.Campaigns.CampaignConditionProductCollectionFilterBuilder _filterBuilder;
        private CampaignProductSortingBuilder _sortingBuilder;
        /// <summary>
        /// Groups built by the latest GetCampaignConditionGroupsAsync call; while null,
        /// SetProductFiltersAsync has no groups to update.
        /// </summary>
        private List<CampaignConditionGroup> _campaignConditionGroups;

        internal CampaignConditionPresenter(Ixritec.BusinessLayer.Campaigns.Campaign campaign, EditableOrderDraft editableOrderDraft, string unitName)
        {
            _editableOrderDraft = editableOrderDraft;
            _campaign = campaign;
            UnitName = unitName;

            // NOTE: this is the initial set of the builder, separating the asynchronous sorting process
            // into sync and async part, which will be cleaner and more appropriate.
            _sortingBuilder = new CampaignProductSortingBuilder();
            // This single builder instance is handed to every group, so all groups sort products
            // ascending by name.
            _sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
        }

        /// <summary>
        /// This overrides the task value in the case of multiplicated campaigns coming from the condition group scales
        /// </summary>
        public int? MinimalQuantity => _campaign.CampaignConditionGroups.MinimalQuantity;

        public string UnitName { get; }

        public bool IsAnyFilterActive { get; set; }

        public async Task<CollectionPresenter<CampaignConditionGroup>> GetCampaignConditionGroupsAsync()
        {
            CollectionPresenter<CampaignConditionGroup> result = null;

            // The filter builder has to exist here because each group below receives it when it is
            // created.
            await InitProductFiltersIfNecessaryAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                Ixritec.BusinessLayer.Campaigns.CampaignConditionGroupCollection campaignConditionGroupCollection = _campaign.CampaignConditionGroups;
                campaignConditionGroupCollection.LoadItems();
                // Replaced on every call, so only groups from the latest call get later filter
                // changes.
                _campaignConditionGroups = new List<CampaignConditionGroup>();
                foreach (Ixritec.BusinessLayer.Campaigns.CampaignConditionGroup blCampaignConditionGroup in campaignConditionGroupCollection)
                {
                    CampaignConditionGroup campaignConditionGroup = CampaignConditionGroup.Create(_campaign, _editableOrderDraft, blCampaignConditionGroup);
                    // false means no GroupProductsChanged event is raised, since nothing could
                    // have loaded these new groups' products yet.
                    campaignConditionGroup.SetFiltersAndSortings(_filterBuilder, _sortingBuilder, false);
                    _campaignConditionGroups.Add(campaignConditionGroup);
                }

                result = new CollectionPresenter<CampaignConditionGroup>(_campaignConditionGroups);
            });

            return result;
        }

        public async Task<CollectionPresenter<CampaignProductFilterBase>> GetAvailableProductFiltersAsync()
        {
            List<CampaignProductFilterBase> filters = new List<CampaignProductFilterBase>();

            // With no order draft, the orderable filter is not added and the result is an empty
            // collection.
            if (_editableOrderDraft != null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    CampaignProductFilterSettingsValue settings = CampaignProductFilterSettings.Instance.GetFilters(CampaignProductFilterScreenType.CampaignDetailConditionProducts);

                    filters.Add(new CampaignConditionProductOrderableOneFromManyFilter(_editableOrderDraft, settings.OrderableValue));
                });
            }

            // Filters without available items are dropped, and this filtered list is what later
            // initialisation reuses.
            CollectionPresenter<CampaignProductFilterBase> result =
                new CollectionPresenter<CampaignProductFilterBase>(filters.Where(x => x.HasAvailableItems).ToList());
            _currentGetFilters = result;

            return result;
        }

        public async Task SetProductFiltersAsync(IEnumerable<CampaignProductFilterBase> filters)
        {
            if (_editableOrderDraft != null)
            {
                CampaignProductFilterSettingsValue settings = new CampaignProductFilterSettingsValue();
                // The orderable-condition-products filter may be absent from the input, for example
                // when it had no available items.
                CampaignConditionProductOrderableOneFromManyFilter orderableFilter =
                    (CampaignConditionProductOrderableOneFromManyFilter) filters.FirstOrDefault(x => x.Type == CampaignProductFilterType.OrderableConditionProducts);
                if (orderableFilter != null)
                {
                    settings.OrderableValue = orderableFilter.Value;

                    // The setting is stored only when the orderable filter was passed in.
                    CampaignProductFilterSettings.Instance.SetFilters(CampaignProductFilterScreenType.CampaignDetailConditionProducts, settings);
                }
                // The builder is rebuilt from all passed filters, whether or not the orderable
                // filter was among them.
                await SetProductFilterInternalAsync(filters);

                if (_campaignConditionGroups != null)
                {
                    foreach (CampaignConditionGroup campaignConditionGroup in _campaignConditionGroups)
                    {
                        // true makes each group post GroupProductsChanged on the UI context, so
                        // subscribers can request the products again.
                        campaignConditionGroup.SetFiltersAndSortings(_filterBuilder, _sortingBuilder, true);
                    }
                }
            }
        }

        private async Task SetProductFilterInternalAsync(IEnumerable<CampaignProductFilterBase> campaignProductsFilters)
        {
            bool isAnyFilterActive = false;

            // A new builder is used each time, so constraints from filters that are no longer
            // passed are dropped.
            Ixritec.BusinessLayer.Campaigns.CampaignConditionProductCollectionFilterBuilder filterBuilder = new CampaignConditionProductCollectionFilterBuilder();

            if (campaignProductsFilters != null)
            {
                foreach (CampaignProductFilterBase filter in campaignProductsFilters)
                {
                    // Each filter is cast to a condition-product filter, and an
                    // InvalidCastException is thrown if it is not one. IsAnyFilterActive becomes
                    // true when at least one SetFilter call returns true.
                    if (await SetProductFilter(filterBuilder, (CampaignProductFilter<CampaignConditionProductCollectionFilterBuilder>)filter))
                    {
                        isAnyFilterActive = true;
                    }
                }
            }

            IsAnyFilterActive = isAnyFilterActive;

            // Groups keep the builder they were given until SetFiltersAndSortings hands them this
            // new one.
            _filterBuilder = filterBuilder;
        }

        private async Task InitProductFiltersIfNecessaryAsync()
        {
            if (!_wasFilterSet)
            {
                // Uses the filters already handed to the caller when there are some; otherwise it
                // fetches them, which also stores them in _currentGetFilters.
                await SetProductFilterInternalAsync(_currentGetFilters ?? await GetAvailableProductFiltersAsync());
                _wasFilterSet = true;
            }
        }

        private async Task<bool> SetProductFilter(Ixritec.BusinessLayer.Campaigns.CampaignConditionProductCollectionFilterBuilder filterBuilder, CampaignProductFilter<CampaignConditionProductCollectionFilterBuilder> productFilter)
        {
            return await productFilter.SetFilter(filterBuilder);
        }
    }
}
