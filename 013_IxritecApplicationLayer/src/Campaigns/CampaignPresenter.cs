/*
 * Builds campaign views for one of three scopes: a customer, an order draft, or every campaign of
 * the current user. GetCampaignCollection picks the source for each load. The list load applies
 * saved or default filters once, the count loads unfiltered, and the timeline always uses a fresh,
 * empty filter builder. GetAvailableFiltersAsync offers filters, SetFiltersAsync turns the chosen
 * ones into a new builder used by later list loads, and WasChangeSomeFilter asks the stored
 * filters whether they changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns.Data;
using Ixritec.ApplicationLayer.Campaigns.Data.Filters;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.ColorPalettes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class CampaignPresenter
    {
        /// <summary>
        /// Null until SetDefaultFilters or SetFiltersAsync assigns it; once set, SetDefaultFilters
        /// leaves it alone, so saved settings are read only on the first load.
        /// </summary>
        private Ixritec.BusinessLayer.Campaigns.CampaignCollectionFilterBuilder _filterBuilder;
        private bool _isAnyFilterActive = false;
        private readonly Customer _customer;
        private readonly EditableOrderDraft _editableOrderDraft;
        /// <summary>
        /// Filters from the last GetAvailableFiltersAsync or SetFiltersAsync call;
        /// WasChangeSomeFilter falls back to them when given null.
        /// </summary>
        private IEnumerable<CampaignFilter> _campaignFilters;

        /// <summary>
        /// With neither scope field set, GetCampaignCollection returns an unscoped collection for
        /// the current user.
        /// </summary>
        internal CampaignPresenter()
        {

        }

        internal CampaignPresenter(Customer customer)
        {
            _customer = customer;
        }

        internal CampaignPresenter(EditableOrderDraft editableOrderDraft)
        {
            _editableOrderDraft = editableOrderDraft;
        }

        public bool IsAnyFilterActive
        {
            get { return _isAnyFilterActive; }
        }

        private Ixritec.BusinessLayer.Campaigns.CampaignCollection GetCampaignCollection()
        {
            var currentUser = ApplicationSessionContext.Instance.CurrentUser.BlUser;

            // Each constructor sets at most one scope field, so at most one of these branches
            // applies; with neither, a new collection is returned.
            if (_customer != null)
            {
                return _customer.BlCustomer.GetCampaigns(currentUser);
            }

            if (_editableOrderDraft != null)
            {
                return _editableOrderDraft.BlOrderDraft.Campaigns;
            }

            return new Ixritec.BusinessLayer.Campaigns.CampaignCollection(currentUser);
        }

        public async Task<int> CountAllCampaignAsync()
        {
            int count = 0;

            await CustomTaskScheduler.Schedule(() =>
            {
                SetDefaultFilters();
                var collection = GetCampaignCollection();
                // Loaded without _filterBuilder, so the count is taken over the unfiltered source
                // even though defaults were just prepared.
                collection.LoadItems();

                count = collection.Count;
            });

            return count;
        }

        public async Task<CampaignsListPresenter> GetCampaignListPresenterAsync()
        {
            CampaignsListPresenter campaignListPresenter = null;

            await CustomTaskScheduler.Schedule(() =>
             {
                 SetDefaultFilters();

                 var campaignCollection = GetCampaignCollection();
                 // Uses the builder from SetFiltersAsync if one was set, otherwise the defaults
                 // built just above.
                 campaignCollection.LoadItems(_filterBuilder);

                 // In order scope the customer passed on is the draft's customer; otherwise it is
                 // the stored customer, which is null in the unscoped case.
                 campaignListPresenter = new CampaignsListPresenter(campaignCollection, _editableOrderDraft, _editableOrderDraft != null ? _editableOrderDraft.GetCustomer() : _customer);
             });

            return campaignListPresenter;
        }

        public async Task<CampaignTimeLineData> GetCampaignTimelineDataAsync()
        {
            CampaignTimeLineData campaignTimeLine = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // A new builder rather than _filterBuilder, so the timeline ignores both saved and
                // user-set filters.
                var filterBuilder = new Ixritec.BusinessLayer.Campaigns.CampaignCollectionFilterBuilder();
                var campaignCollection = GetCampaignCollection();
                campaignCollection.LoadItems(filterBuilder);

                var campaignTimeLineCampaigns = campaignCollection.Select(x =>
                {
                    var campaign = new Campaign(x, _editableOrderDraft, _editableOrderDraft != null ? _editableOrderDraft.GetCustomer() : _customer);
                    campaign.ColorType = CampaignColorManager.Instance.GetCampaignColorType(campaign);
                    return campaign;
                }).ToList();

                // The overall range comes from the loaded collection and is paired with the
                // wrapped, colored campaigns.
                campaignTimeLine = new CampaignTimeLineData(campaignCollection.GetCampaignsRange(), campaignTimeLineCampaigns);
            });

            return campaignTimeLine;
        }

        public async Task<CollectionPresenter<CampaignFilter>> GetAvailableFiltersAsync()
        {
            List<CampaignFilter> filters = new List<CampaignFilter>();

            await CustomTaskScheduler.Schedule(() =>
            {
                filters.Add(new CampaignTimePeriodWithCampaignTypesFilter(GetCampaignPeriods()));
                filters.Add(new CampaignTypeFilter(GetCampaignTypes()));
                filters.Add(new CampaignCustomerGroupFilter(GetCustomerGroupCollection()));                
            });
            
            // Filters with no available items are hidden from the caller, but _campaignFilters
            // keeps all three for later change checks.
            var availableFilters = new CollectionPresenter<CampaignFilter>(filters.Where(x => x.HasAvailableItems).ToList());

            _campaignFilters = filters.ToList();

            return availableFilters;
        }

        public async Task SetFiltersAsync(IEnumerable<CampaignFilter> campaignFilters)
        {
            // A filter counts as active when its SetFilter returns true; one active filter is
            // enough for IsAnyFilterActive.
            bool isAnyFilterActive = false;
            var filterBuilder = new Ixritec.BusinessLayer.Campaigns.CampaignCollectionFilterBuilder();

            if (campaignFilters != null)
            {
                // Filters write into one shared builder, each awaited before the next, so a later
                // filter adds to the conditions of earlier ones.
                foreach (CampaignFilter campaignFilter in campaignFilters)
                {
                    bool active = await campaignFilter.SetFilter(filterBuilder);
                    if(active)
                    {
                        isAnyFilterActive = true;
                    }
                }
            }

            // The fields are replaced only after every filter has been applied; if a SetFilter
            // call throws, the previous builder and flag remain. A null argument yields an empty
            // builder and no active filter.
            _campaignFilters = campaignFilters;
            _isAnyFilterActive = isAnyFilterActive;
            _filterBuilder = filterBuilder;
        }

        /// <summary>
        /// Checks the given filters, or without them the filters stored by the last Get or Set
        /// call; with neither there is no change.
        /// </summary>
        public bool WasChangeSomeFilter(IEnumerable<CampaignFilter> filters)
        {
            var filtersToCheck = filters ?? _campaignFilters;
            return filtersToCheck != null && filtersToCheck.Any(x=>x.WasChanged);
        }

        private void SetDefaultFilters()
        {
            if (_filterBuilder == null)
            {
                _filterBuilder = new Ixritec.BusinessLayer.Campaigns.CampaignCollectionFilterBuilder();

                var savedFilters = CampaignFilterSettings.Instance.GetSavedFilters();

                // With no saved settings, all three periods are used from today through today plus
                // 13 (a 14-day window) when there is no current customer activity, or today only
                // when there is one. With saved settings, the saved periods are used and the
                // window ends DaysRange − 1 days after today; a DaysRange of 7 gives today through
                // today plus 6.
                _filterBuilder.FilterCampaignsWherePeriodIntersects(savedFilters == null ? new List<BusinessLayer.Campaigns.CampaignPeriod>() { BusinessLayer.Campaigns.CampaignPeriod.InStore, BusinessLayer.Campaigns.CampaignPeriod.Planning, BusinessLayer.Campaigns.CampaignPeriod.WholesalerBuying } : GetCampaignPeriodsFromFilters(savedFilters.Periods), CurrentDateTime.Instance.Get().Date, CurrentDateTime.Instance.Get().Date.AddDays(savedFilters != null ? (int)savedFilters.DaysRange - 1 : (ApplicationSessionContext.Instance.CurrentCustomerActivity == null ? 13 : 0)));
            }
        }

        /// <summary>
        /// Maps period types to business-layer periods in input order, keeping duplicates; types
        /// the switch does not name are skipped.
        /// </summary>
        private List<Ixritec.BusinessLayer.Campaigns.CampaignPeriod> GetCampaignPeriodsFromFilters(System.Collections.Generic.IEnumerable<CampaignPeriodType> campaignPeriodTypes)
        {
            var campaignPeriods = new List<Ixritec.BusinessLayer.Campaigns.CampaignPeriod>();

            foreach (CampaignPeriodType periodType in campaignPeriodTypes)
            {
                switch (periodType)
                {
                    case CampaignPeriodType.InStorePeriod:
                        campaignPeriods.Add(Ixritec.BusinessLayer.Campaigns.CampaignPeriod.InStore);
                        break;
                    case CampaignPeriodType.PlanningPeriod:
                        campaignPeriods.Add(Ixritec.BusinessLayer.Campaigns.CampaignPeriod.Planning);
                        break;
                    case CampaignPeriodType.WHBuyingPeriod:
                        campaignPeriods.Add(Ixritec.BusinessLayer.Campaigns.CampaignPeriod.WholesalerBuying);
                        break;
                }
            }

            return campaignPeriods;
        }

        private IEnumerable<CampaignPeriodType> GetCampaignPeriods()
        {
            return new List<CampaignPeriodType> { CampaignPeriodType.InStorePeriod, CampaignPeriodType.WHBuyingPeriod, CampaignPeriodType.PlanningPeriod };
        }

        private IEnumerable<Ixritec.ApplicationLayer.Codelists.CodelistItem> GetCampaignTypes()
        {
            // The codelist is loaded, then each value is wrapped; ToList materializes inside the
            // scheduled work.
            var campaignTypes = Ixritec.BusinessLayer.Campaigns.Campaign.CampaignTypePossibleValues;
            campaignTypes.LoadItems();
            return campaignTypes.Select(x => new Ixritec.ApplicationLayer.Codelists.CodelistItem(x)).ToList();
        }

        private IEnumerable<Ixritec.ApplicationLayer.Groups.CustomerGroup> GetCustomerGroupCollection()
        {
            var customerGroups = new Ixritec.BusinessLayer.Groups.CustomerGroupCollection();
            // All customer groups are loaded and wrapped, with no restriction by user or scope.
            customerGroups.LoadItems();
            return customerGroups.Select(customerGroup => new Ixritec.ApplicationLayer.Groups.CustomerGroup(customerGroup)).ToList();
        }
    }
}
