/*
 * Keeps the current filters, full-text term and sorting for a customer list, and loads that list
 * on request. Each setter stores its state and raises CustomerCollectionChanged.
 * GetAvailableCustomersAsync turns the current state into a business-layer filter builder and
 * sorting builder, loads a CustomerCollection and wraps it in a CustomerListPresenter. The
 * presenter also builds the choice lists a screen offers, such as filters, sortings, contract
 * types and print templates. Permission checks are awaited first, and the loading work runs inside
 * CustomTaskScheduler.Schedule. Named filter configurations are cached per StoredFilterScreenUsage
 * and stored through CustomerStoredFilterPresenter, so that cache must be loaded before
 * DiscardFilterAsync or the last-used marking touches it.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Contracts;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers.Filters;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.Filters;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Contracts;
using Ixritec.BusinessLayer.PrintTemplates;
using ContractType = Ixritec.ApplicationLayer.Contracts.ContractType;
using CustomerExtendedSummaryPrintTemplate = Ixritec.ApplicationLayer.PrintTemplates.CustomerExtendedSummaryPrintTemplate;
using GeographicCoordinates = Ixritec.ApplicationLayer.Infrastructure.GeographicCoordinates;
using SortingDirection = Ixritec.BusinessLayer.Infrastructure.SortingDirection;
#endregion
namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Each instance holds its own filter, full-text and sorting state, and
    /// GetAvailableCustomersAsync reads that state at call time, so a setter has to finish before a
    /// load will reflect it.
    /// </summary>
    public class CustomerPresenter
    {
        /// <summary>
        /// Creates every CustomerFilter that GetFiltersAsync offers, in the order that method adds
        /// them.
        /// </summary>
        private readonly CustomerFactory _customerFactory;

        /// <summary>
        /// Read by each customer load. The constructor starts it with name ascending, and
        /// SetSortingAsync replaces it with a fresh builder holding the chosen sorting.
        /// </summary>
        private BusinessLayer.Customers.CustomerSortingBuilder _customerSortingBuilder;
        /// <summary>
        /// Null until SetCustomerFilters runs. CreateCustomerCollectionFilterBuilder skips a null
        /// value, so the load then applies no user filters.
        /// </summary>
        private IEnumerable<CustomerFilter> _actualFilters;
        /// <summary>
        /// Null, empty or whitespace means no full-text filter is applied when customers load.
        /// </summary>
        private string _fullTextSearch;
        /// <summary>
        /// Null when the parameterless constructor is used. When set, every load is limited to
        /// these campaigns, and GetFiltersAsync leaves out the campaign filter.
        /// </summary>
        private readonly IEnumerable<Campaign> _campaigns;
        private readonly CustomerStoredFilterPresenter _customerStoredFilterPresenter;
        /// <summary>
        /// Not set by the constructor, so until SetSortingAsync runs it holds the enum's default
        /// value. SaveFilterConfigurationInternalAsync stores whatever value it has at that moment.
        /// </summary>
        private CustomerSorting _customerSorting;
        /// <summary>
        /// Cache of the Default entry plus the stored sets, valid only for the usage kept in the
        /// field below.
        /// </summary>
        private List<AvailableFilterConfiguration<AvailableFilterType>> _availableFilterConfigurations;
        /// <summary>
        /// The screen usage the cached list was loaded for. Asking for a different usage forces a
        /// reload.
        /// </summary>
        private StoredFilterScreenUsage _availableFilterConfigurationsUsage;

        /// <summary>
        /// Raised with EventArgs.Empty by SetCustomerFilters, SetCustomerFulltext and
        /// SetSortingAsync, after the new state is fully in place.
        /// </summary>
        public event EventHandler CustomerCollectionChanged;

        #region Public Methods

        /// <summary>
        /// Sets up an unrestricted presenter, with no campaign scope and a default sorting.
        /// </summary>
        public CustomerPresenter()
        {
            _customerSortingBuilder = new BusinessLayer.Customers.CustomerSortingBuilder();
            // This name-ascending start matches the sorting that
            // GetFilterConfigurationSortingAsync returns for non-custom configurations.
            _customerSortingBuilder.AddSortingByName(SortingDirection.Ascending);
            _customerFactory = new CustomerFactory();
            _customerStoredFilterPresenter = new CustomerStoredFilterPresenter();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the builder, factory and stored-filter
        /// presenter exist before the campaigns are kept.
        /// </summary>
        public CustomerPresenter(IEnumerable<Campaign> campaigns) : this()
        {
            _campaigns = campaigns;
        }

        /// <summary>
        /// The filter builder is prepared on the caller's side and only the collection load is
        /// scheduled. Templates come back in the order the collection enumerates them.
        /// </summary>
        public static async Task<CollectionPresenter<CustomerExtendedSummaryPrintTemplate>> GetAvailableExtendedSummaryPrintTemplates()
        {
            var printTemplates = new List<CustomerExtendedSummaryPrintTemplate>();

            var filter = new PrintTemplateCollectionFilterBuilder();
            filter.FilterCustomerExtendedSummaryPrintTemplates();
            // Limits the load to the formats the current session supports.
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            // The list is filled inside the scheduled work and is wrapped only after the await
            // completes, so the presenter always receives the full set.
            await CustomTaskScheduler.Schedule(() =>
            {
                var printTemplateCollection = new PrintTemplateCollection();
                printTemplateCollection.LoadItems(filter);

                foreach (var printTemplate in printTemplateCollection)
                {
                    // This cast depends on the filter above returning only the customer extended
                    // summary kind. Any other item would throw InvalidCastException.
                    printTemplates.Add(new CustomerExtendedSummaryPrintTemplate((BusinessLayer.PrintTemplates.CustomerExtendedSummaryPrintTemplate)printTemplate));
                }
            });

            return new CollectionPresenter<CustomerExtendedSummaryPrintTemplate>(printTemplates);
        }

        /// <summary>
        /// Loads the contract types tied to the current user's default sales team and wraps each
        /// one for the application layer.
        /// </summary>
        public async Task<CollectionPresenter<ContractType>> GetContractTypePossibleValuesAsync()
        {
            List<ContractType> contractTypes = new List<ContractType>();

            await CustomTaskScheduler.Schedule(() =>
            {
                ContractTypeCollection contractTypeCollection = new ContractTypeCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam);
                contractTypeCollection.LoadItems();
                contractTypes.AddRange(contractTypeCollection.Select(x => new ContractType(x)));
            });

            return new CollectionPresenter<ContractType>(contractTypes);
        }

        /// <summary>
        /// Builds a fresh set of filter objects on every call. The order of the Add calls is the
        /// order in the result. Permissions are awaited before scheduling because the scheduled
        /// delegate is synchronous and cannot await them.
        /// </summary>
        public async Task<CollectionPresenter<CustomerFilter>> GetFiltersAsync()
        {
            UserPermissionsPresenter userPermissions = ApplicationSessionContext.Instance.CurrentUser.Permissions;
            bool canViewStoreRatings = await userPermissions.HasPermissionToViewStoreRatingAsync();
            bool canViewCampaigns = await userPermissions.HasPermissionToViewCampaignsAsync();
            // Quest filtering needs both the permission and gamification being available. If
            // either is false, the filter is left out.
            bool canViewGameQuests = await userPermissions.HasPermissionToViewGamificationAsync() && GamificationManager.Instance.IsGamificationAvailable;
            List<CustomerFilter> result = new List<CustomerFilter>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var availableTerritories = ApplicationSessionContext.Instance.CurrentUser.BlUser.AssignedTopTerritories;
                availableTerritories.LoadItems();
                // The territory filter is offered only when the user has at least one assigned top
                // territory once they are loaded.
                if (availableTerritories.Count > 0)
                    result.Add(_customerFactory.GetTerritoryCustomerFilter());

                // The route filter is offered only on Windows and Android tablet platforms, and
                // only for route-related users.
                if (ApplicationSessionContext.Instance.PlatformType == PlatformType.Windows
                    || ApplicationSessionContext.Instance.PlatformType == PlatformType.AndroidTablet)
                {
                    if (ApplicationSessionContext.Instance.CurrentUser.BlUser.RouteRelated)
                        result.Add(_customerFactory.GetCustomerRouteFilter());
                }

                if (canViewStoreRatings)
                    result.Add(_customerFactory.StoreRatingFilter());

                result.Add(_customerFactory.GetContractCustomerFilter());
                result.AddRange(_customerFactory.GetCodelistCustomerFilters());
                result.AddRange(_customerFactory.GetSTCodelistCustomerFilters());
                result.AddRange(_customerFactory.GetGenInfoCustomerFilters());
                result.Add(_customerFactory.OrderBlockCustomerFilter());
                result.Add(_customerFactory.CreditBlockCustomerFilter());
                result.Add(_customerFactory.ActivityBlockCustomerFilter());
                result.Add(_customerFactory.ProspectBlockCustomerFilter());
                result.Add(_customerFactory.DirectBlockCustomerFilter());
                result.Add(_customerFactory.WholesalerCustomerFilter());
                result.Add(_customerFactory.LastVisitCustomerFilter());
                result.Add(_customerFactory.NotVisitedSinceFilter());

                // When the presenter was built with campaigns, those already scope every load, so
                // no campaign filter is offered even with permission.
                if(_campaigns == null && canViewCampaigns)
                    result.Add(_customerFactory.GetCampaignCustomerFilter());

                result.Add(_customerFactory.DistanceFilter());

                if (canViewGameQuests)
                    result.Add(_customerFactory.GameQuestsFilter());

                result.Add(_customerFactory.GetOpportunityValueFilter());

                result.Add(_customerFactory.GetOpportunityPriorityFilter());
            });

            // Runs after the scheduled work finishes and drops every filter that reports no
            // available items. For example, a codelist filter with no entries never reaches the
            // caller.
            var filteredResult = result.Where(x => x.HasAvailableItems).ToList();
            return new CollectionPresenter<CustomerFilter>(filteredResult);
        }

        /// <summary>
        /// Returns sortings in a fixed display order: name, id, last visit, city, zip and visit
        /// priority, each ascending then descending, then distance, the gated store-rating pair and
        /// points, and finally opportunity value.
        /// </summary>
        public async Task<IEnumerable<CustomerSorting>> GetAvailableSortingsAsync()
        {
            UserPermissionsPresenter userPermissions = ApplicationSessionContext.Instance.CurrentUser.Permissions;
            bool canViewStoreRatings = await userPermissions.HasPermissionToViewStoreRatingAsync();
            // Points sorting is offered only with the gamification permission and with
            // gamification available, the same gate GetFiltersAsync uses for quest filters.
            bool canViewQuests = await userPermissions.HasPermissionToViewGamificationAsync() && GamificationManager.Instance.IsGamificationAvailable;
            List<CustomerSorting> result = new List<CustomerSorting>();
            await CustomTaskScheduler.Schedule(() =>
            {
                result.Add(CustomerSorting.CustomerNameAscending);
                result.Add(CustomerSorting.CustomerNameDescending);
                result.Add(CustomerSorting.CustomerIdAscending);
                result.Add(CustomerSorting.CustomerIdDescending);
                result.Add(CustomerSorting.CustomerLastVisitAscending);
                result.Add(CustomerSorting.CustomerLastVisitDescending);
                result.Add(CustomerSorting.CustomerCityAscending);
                result.Add(CustomerSorting.CustomerCityDescending);
                result.Add(CustomerSorting.CustomerZipAscending);
                result.Add(CustomerSorting.CustomerZipDescending);
                result.Add(CustomerSorting.CustomerVisitPriorityAscending);
                result.Add(CustomerSorting.CustomerVisitPriorityDescending);
                result.Add(CustomerSorting.Distance);
                if (canViewStoreRatings)
                {
                    result.Add(CustomerSorting.StoreRatingAscending);
                    result.Add(CustomerSorting.StoreRatingDescending);
                }
                if (canViewQuests)
                    result.Add(CustomerSorting.AvailablePoints);
                result.Add(CustomerSorting.OpportunityValueAscending);
                result.Add(CustomerSorting.OpportunityValueDescending);
            });

            return result;
        }

        /// <summary>
        /// The sequence is kept as given and enumerated again on every customer load. Passing null
        /// clears all user filters.
        /// </summary>
        public void SetCustomerFilters(IEnumerable<CustomerFilter> filters)
        {
            _actualFilters = filters;
            OnCustomerCollectionChanged();
        }

        public void SetCustomerFulltext(string fulltext)
        {
            this._fullTextSearch = fulltext;
            OnCustomerCollectionChanged();
        }

        /// <summary>
        /// A new builder is made each time so that sortings from earlier calls don't pile up. The
        /// given user, or the current user when null, feeds the last-visit, visit-priority,
        /// store-rating and opportunity sortings. The event fires only once the builder is filled.
        /// </summary>
        public async Task SetSortingAsync(CustomerSorting customerSorting, User user = null)
        {
            _customerSortingBuilder = new BusinessLayer.Customers.CustomerSortingBuilder();
            _customerSorting = customerSorting;
            await this.SetCustomerSotingBuilderAsync(user ?? ApplicationSessionContext.Instance.CurrentUser, customerSorting, _customerSortingBuilder);
            OnCustomerCollectionChanged();
        }

        /// <summary>
        /// A null user or the current user loads without a territory restriction. Any other user
        /// limits the list to that user's territory and its sub-territories.
        /// </summary>
        public async Task<CustomerListPresenter> GetAvailableCustomersAsync(User user = null)
        {
            return await GetAvailableCustomersAsync(user, null);
        }

        /// <summary>
        /// Limits the load to customers of the given sales team, on top of the current filters.
        /// </summary>
        public async Task<CustomerListPresenter> GetAvailableCustomersAsync(SalesTeam salesTeam)
        {
            return await GetAvailableCustomersAsync(null, salesTeam);
        }

        /// <summary>
        /// Counts the current user's new-customer requests in the AwaitingApproval or Draft status.
        /// It throws InvalidOperationException before any loading if the user may not create
        /// customers.
        /// </summary>
        public async Task<int> GetPendingRequestsCountAsync()
        {
            int result = 0;
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToCreateCustomerAsync())
                throw new InvalidOperationException("Unable create new customer");
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Customers.CustomerModificationRequestCollectionFilterBuilder customerModificationRequestFilter = new BusinessLayer.Customers.CustomerModificationRequestCollectionFilterBuilder();
                // Only new-customer requests in the AwaitingApproval or Draft status are counted.
                customerModificationRequestFilter.FilterCustomerModificationRequestsWithStatuses(new BusinessLayer.Customers.CustomerApprovalStatus[] { BusinessLayer.Customers.CustomerApprovalStatus.AwaitingApproval, BusinessLayer.Customers.CustomerApprovalStatus.Draft });
                // Combined with the status filter above, so a request must be both new and in one
                // of those two statuses to be counted.
                customerModificationRequestFilter.FilterNewCustomerModificationRequests();
                var items = ApplicationSessionContext.Instance.CurrentUser.BlUser.CustomerModificationRequests.LoadItems(customerModificationRequestFilter);
                result = items.Count();
            });
            return result;
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, so later CreateFilterConfigurationAsync and
        /// DiscardFilterAsync calls change what the caller holds.
        /// </summary>
        public async Task<List<AvailableFilterConfiguration<AvailableFilterType>>> GetAvailableFilterConfigurationsAsync(StoredFilterScreenUsage storedFilterScreenUsage)
        {
            await InitAvailableFilterConfigurationsIfNeededAsync(storedFilterScreenUsage);
            return _availableFilterConfigurations;
        }

        /// <summary>
        /// Returns new, empty filters. Only Custom configurations get stored values restored into
        /// them by name.
        /// </summary>
        public async Task<CollectionPresenter<CustomerFilter>> GetFilterConfigurationAsync(AvailableFilterConfiguration<AvailableFilterType> configuration)
        {
            var filterConfiguration = await GetFiltersAsync();
            if (configuration.Type == AvailableFilterType.Custom)
            {
                await _customerStoredFilterPresenter.RestoreFilterValuesAsync(configuration.Name, filterConfiguration);
            }
            return filterConfiguration;
        }

        /// <summary>
        /// A Default configuration always gets name ascending. A Custom one gets whatever sorting
        /// was saved under its name.
        /// </summary>
        public async Task<CustomerSorting> GetFilterConfigurationSortingAsync(AvailableFilterConfiguration<AvailableFilterType> configuration)
        {
            var sorting = CustomerSorting.CustomerNameAscending;
            if (configuration.Type == AvailableFilterType.Custom)
            {
                sorting = await _customerStoredFilterPresenter.GetSavedSortingAsync(configuration.Name);
            }
            return sorting;
        }

        /// <summary>
        /// A Default configuration yields null, which SetCustomerFulltext treats as no search term.
        /// </summary>
        public async Task<string> GetFilterConfigurationFulltextAsync(AvailableFilterConfiguration<AvailableFilterType> configuration)
        {
            string fulltext = null;
            if (configuration.Type == AvailableFilterType.Custom)
            {
                fulltext = await _customerStoredFilterPresenter.GetSavedFulltextAsync(configuration.Name);
            }
            return fulltext;
        }

        /// <summary>
        /// Stores the name for the screen usage and updates the LastUsed flags on the cached
        /// entries.
        /// </summary>
        public async Task SetLastUsedSavedFilterNameAsync(AvailableFilterConfiguration<AvailableFilterType> configuration, StoredFilterScreenUsage storedFilterScreenUsage)
        {
            await SetLastUsedFilterConfigurationAsync(configuration, storedFilterScreenUsage);
        }

        /// <summary>
        /// Overwrites the stored values under this configuration's name with the presenter's
        /// current filters, full-text term and sorting.
        /// </summary>
        public async Task SaveFilterConfigurationAsync(AvailableFilterConfiguration<AvailableFilterType> configuration, StoredFilterScreenUsage storedFilterScreenUsage)
        {
            await SaveFilterConfigurationInternalAsync(configuration, storedFilterScreenUsage);
        }

        /// <summary>
        /// Loads the cache for this usage first, so the new entry joins the right list. The new
        /// entry is appended after the existing sets and becomes the last used one. No check for an
        /// existing entry with the same name is made here.
        /// </summary>
        public async Task CreateFilterConfigurationAsync(string name, StoredFilterScreenUsage storedFilterScreenUsage)
        {
            await InitAvailableFilterConfigurationsIfNeededAsync(storedFilterScreenUsage);
            var newFilterConfiguration = new AvailableFilterConfiguration<AvailableFilterType>
            {
                Name = name,
                Type = AvailableFilterType.Custom
            };
            _availableFilterConfigurations.Add(newFilterConfiguration);
            await SaveFilterConfigurationInternalAsync(newFilterConfiguration, storedFilterScreenUsage);
        }

        public async Task DiscardFilterAsync(AvailableFilterConfiguration<AvailableFilterType> configuration)
        {
            // Deletes the stored values by name first, then takes the entry out of the cache. The
            // cache must already be loaded, or the Remove call throws NullReferenceException.
            await _customerStoredFilterPresenter.DiscardStoredFilterAsync(configuration.Name);
            _availableFilterConfigurations.Remove(configuration);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Copying the delegate to a local means an unsubscribe between the null check and the call
        /// cannot leave a null to invoke.
        /// </summary>
        protected virtual void OnCustomerCollectionChanged()
        {
            var handler = CustomerCollectionChanged;
            if (handler != null)
                handler.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Filters are set up on the caller's side, because each CustomerFilter.SetFilter is
        /// awaited. Only the full-text filter and the load run inside the scheduled work, using
        /// whatever sorting builder is current at that moment.
        /// </summary>
        private async Task<CustomerListPresenter> GetAvailableCustomersAsync(User user, SalesTeam salesTeam)
        {
            BusinessLayer.Customers.CustomerCollection customerCollection = null;
            var customerCollectionFilterBuilder = await CreateCustomerCollectionFilterBuilder(_actualFilters);

            // For example, passing the current user adds nothing here, so the result is the same
            // as passing null.
            if (user != null && !ApplicationSessionContext.Instance.CurrentUser.Equals(user))
                customerCollectionFilterBuilder.FilterCustomersFromUsersTerritoryAndItsSubTerritories(user.BlUser, true);

            if (salesTeam != null)
                customerCollectionFilterBuilder.FilterCustomersForSalesTeams(new [] { salesTeam.BlSalesTeam });


            await CustomTaskScheduler.Schedule(() =>
            {
                customerCollection = new BusinessLayer.Customers.CustomerCollection();
                // A term such as "  " is ignored, and the load runs unfiltered by text.
                if (!String.IsNullOrWhiteSpace(this._fullTextSearch))
                    customerCollectionFilterBuilder.FilterCustomersUsingFulltext(this._fullTextSearch);
                customerCollection.LoadItems(customerCollectionFilterBuilder, _customerSortingBuilder);
            });
            return new CustomerListPresenter(customerCollection);
        }

        /// <summary>
        /// Gathers every asynchronous input first: sales teams, the current position when sorting
        /// by distance, and the quest SQL when sorting by points. The synchronous switch inside the
        /// scheduled work then adds the sort keys in order. Values not matched by a case add
        /// nothing, which leaves the fresh builder without any sort key.
        /// </summary>
        private async Task SetCustomerSotingBuilderAsync(User user, CustomerSorting customerSorting, BusinessLayer.Customers.CustomerSortingBuilder customerSortingBuilder)
        {
            var salesTeams = await user.GetSalesTeamsForUserOnlyAsync();
            GeographicCoordinates currentCoordinates = null;
            // The position is looked up only for distance sorting, since no other case uses it.
            if (customerSorting == CustomerSorting.Distance)
            {
                var c = await ApplicationSessionContext.Instance.GetCurrentGeographicCoordinatesAsync();
                currentCoordinates = c;
            }
            string questSortingSql = string.Empty;
            var questSortingParameters = new List<BusinessLayer.Infrastructure.Database.DbWrappers.DbParameter>();
            // Gamification is asked for a sort fragment only for the points sorting. Otherwise the
            // string stays empty and the parameter list stays empty.
            if (customerSorting == CustomerSorting.AvailablePoints)
            {
                // The context refers to the customer id column by the name "Customer.CUS_ID", and
                // the resulting SQL fragment is passed as-is, with its parameters, to AddSortingByQuests.
                string s = await GamificationManager.Instance.CustomerFilterProvider.GetSortBySqlAsync(GameContext.CreateGameContextForCustomerFilter("Customer.CUS_ID"), questSortingParameters);
                questSortingSql = s;
            }
            await CustomTaskScheduler.Schedule(() =>
            {
                // Loaded for every sorting, although only the two visit-priority cases use it.
                var visitPriorityData = BusinessLayer.Customers.Customer.GetVisitPriorityData();
                switch (customerSorting)
                {
                    case CustomerSorting.CustomerNameAscending:
                        customerSortingBuilder.AddSortingByName(SortingDirection.Ascending);
                        break;
                    case CustomerSorting.CustomerNameDescending:
                        customerSortingBuilder.AddSortingByName(SortingDirection.Descending);
                        break;
                    case CustomerSorting.CustomerIdAscending:
                        customerSortingBuilder.AddSortingById(SortingDirection.Ascending);
                        break;
                    case CustomerSorting.CustomerIdDescending:
                        customerSortingBuilder.AddSortingById(SortingDirection.Descending);
                        break;
                    case CustomerSorting.CustomerCityAscending:
                        customerSortingBuilder.AddSortingByCity(SortingDirection.Ascending);
                        break;
                    case CustomerSorting.CustomerCityDescending:
                        customerSortingBuilder.AddSortingByCity(SortingDirection.Descending);
                        break;
                    case CustomerSorting.CustomerLastVisitAscending:
                        customerSortingBuilder.AddSortingByLastVisit(user.BlUser, SortingDirection.Ascending);
                        break;
                    case CustomerSorting.CustomerLastVisitDescending:
                        customerSortingBuilder.AddSortingByLastVisit(user.BlUser, SortingDirection.Descending);
                        break;
                    case CustomerSorting.CustomerVisitPriorityAscending:
                        customerSortingBuilder.AddSortingByVisitPriority(user.BlUser, salesTeams.Select(x => x.BlSalesTeam), SortingDirection.Ascending, visitPriorityData);
                        break;
                    case CustomerSorting.CustomerVisitPriorityDescending:
                        customerSortingBuilder.AddSortingByVisitPriority(user.BlUser, salesTeams.Select(x => x.BlSalesTeam), SortingDirection.Descending, visitPriorityData);
                        break;
                    case CustomerSorting.CustomerZipAscending:
                        customerSortingBuilder.AddSortingByZip(SortingDirection.Ascending);
                        break;
                    case CustomerSorting.CustomerZipDescending:
                        customerSortingBuilder.AddSortingByZip(SortingDirection.Descending);
                        break;
                    case CustomerSorting.StoreRatingAscending:
                        customerSortingBuilder.AddSortingByStoreRating(user.BlUser, salesTeams.Select(x => x.BlSalesTeam), SortingDirection.Ascending);
                        break;
                    case CustomerSorting.StoreRatingDescending:
                        customerSortingBuilder.AddSortingByStoreRating(user.BlUser, salesTeams.Select(x => x.BlSalesTeam), SortingDirection.Descending);
                        break;
                    case CustomerSorting.Distance:
                        // Without a usable position, such as null or empty coordinates, distance
                        // sorting falls back to name ascending.
                        if (currentCoordinates != null && !currentCoordinates.IsEmpty)
                            customerSortingBuilder.AddSortingByDistance(currentCoordinates.GeographicCoordinatesBl);
                        else
                            customerSortingBuilder.AddSortingByName(SortingDirection.Ascending);
                        break;
                    case CustomerSorting.AvailablePoints:
                        // With an empty quest fragment only the id sort is applied. Otherwise id
                        // ascending breaks ties between customers with equal points.
                        if (!String.IsNullOrWhiteSpace(questSortingSql))
                            customerSortingBuilder.AddSortingByQuests(questSortingSql, questSortingParameters);
                        customerSortingBuilder.AddSortingById(SortingDirection.Ascending);
                        break;
                    case CustomerSorting.OpportunityValueAscending:
                        customerSortingBuilder.AddSortingByOpportunityValue(SortingDirection.Ascending, user.BlUser);
                        // Name ascending orders customers that have the same opportunity value.
                        customerSortingBuilder.AddSortingByName(SortingDirection.Ascending);
                        break;
                    case CustomerSorting.OpportunityValueDescending:
                        customerSortingBuilder.AddSortingByOpportunityValue(SortingDirection.Descending, user.BlUser);
                        customerSortingBuilder.AddSortingByName(SortingDirection.Ascending);
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Campaign scoping goes in first, then each filter adds its own condition in the order
        /// given. Each SetFilter is awaited before the next one starts.
        /// </summary>
        private async Task<BusinessLayer.Customers.CustomerCollectionFilterBuilder> CreateCustomerCollectionFilterBuilder(IEnumerable<CustomerFilter> filters)
        {
            var customerCollectionFilterBuilder = new BusinessLayer.Customers.CustomerCollectionFilterBuilder();

            if(_campaigns != null)
                customerCollectionFilterBuilder.FilterCustomersFromCampaings(_campaigns.Select(x => x.BlCampaign));

            if (filters != null)
            {
                foreach (CustomerFilter filter in filters)
                {
                    await filter.SetFilter(customerCollectionFilterBuilder);
                }
            }

            return customerCollectionFilterBuilder;
        }

        private async Task SetLastUsedFilterConfigurationAsync(AvailableFilterConfiguration<AvailableFilterType> configuration, StoredFilterScreenUsage storedFilterScreenUsage)
        {
            await _customerStoredFilterPresenter.SetLastUsedSavedFilterNameAsync(configuration.Name, storedFilterScreenUsage);
            // Clears the flag on every cached entry before setting it on the given one, so at most
            // one cached entry stays marked when the configuration belongs to the list.
            _availableFilterConfigurations.ForEach(x => x.LastUsed = false);
            configuration.LastUsed = true;
        }

        /// <summary>
        /// Loaded once for each screen usage in turn. The built-in Default entry comes first,
        /// followed by the stored sets, marked last used for the given screen usage.
        /// </summary>
        private async Task InitAvailableFilterConfigurationsIfNeededAsync(StoredFilterScreenUsage storedFilterScreenUsage)
        {
            // Reloads when nothing is cached or the usage differs. For example, calls with usages
            // A, A, B load, reuse, then reload. Going back to A reloads again, since only one
            // usage is kept.
            if (_availableFilterConfigurations == null || _availableFilterConfigurationsUsage != storedFilterScreenUsage)
            {
                _availableFilterConfigurationsUsage = storedFilterScreenUsage;
                _availableFilterConfigurations =
                    new List<AvailableFilterConfiguration<AvailableFilterType>>
                    {
                        new AvailableFilterConfiguration<AvailableFilterType>
                        {
                            // The built-in entry has no Name. The Default type is what makes the
                            // filter, sorting and full-text getters skip stored values for it.
                            Type = AvailableFilterType.Default
                        }
                    };
                _availableFilterConfigurations.AddRange(await _customerStoredFilterPresenter.GetStoredFiltersAsync(storedFilterScreenUsage));
            }
        }

        /// <summary>
        /// Saves the current filters, full-text term and sorting under the configuration's name,
        /// then marks it last used. With no filters set yet, an empty set is saved.
        /// </summary>
        private async Task SaveFilterConfigurationInternalAsync(AvailableFilterConfiguration<AvailableFilterType> newFilterConfiguration, StoredFilterScreenUsage storedFilterScreenUsage)
        {
            // If SetSortingAsync never ran, _customerSorting still holds its default value, and
            // that value is what gets stored.
            await _customerStoredFilterPresenter.SaveFilterValuesAsync(newFilterConfiguration.Name, _fullTextSearch, _customerSorting, _actualFilters ?? Enumerable.Empty<CustomerFilter>());
            await SetLastUsedFilterConfigurationAsync(newFilterConfiguration, storedFilterScreenUsage);
        }

        #endregion
    }
}
