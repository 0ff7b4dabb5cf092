/*
 * Wraps a business-layer campaign for the application layer. Most fields are exposed read-only,
 * and some values are derived from them. Begin and End are computed once from the campaign's
 * period dates and then cached. The async methods run business-layer loading inside
 * CustomTaskScheduler.Schedule and pass results out through captured locals or cached fields. An
 * optional order draft and customer, given at construction, change which budgets, usage counts,
 * product sorting and edit paths apply. Editing an order goes through
 * GetFailedValidationsBeforeEditAsync and then PrepareForEditCampaignOrderAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Infra = Ixritec.BusinessLayer.Infrastructure;
using BlCampaigns = Ixritec.BusinessLayer.Campaigns;
using BLBudgets = Ixritec.BusinessLayer.Budgets;
using Users = Ixritec.BusinessLayer.Users;
using Products = Ixritec.BusinessLayer.Products;
using BLCustomers = Ixritec.BusinessLayer.Customers;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Users;
using App = Ixritec.ApplicationLayer;
using Ixritec.ApplicationLayer.SalesFolder;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Groups;
using Ixritec.ApplicationLayer.Core.ColorPalettes;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class Campaign
    {
        /// <summary>
        /// The wrapped business-layer campaign. Nearly every property and method reads through it,
        /// and the Type getter dereferences it without a null check.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Campaigns.Campaign _campaign;

        /// <summary>
        /// Null when the one-argument constructor was used. Most methods check for that, but
        /// GetNumberOfUsesPerCampaignAsync and IsCustomerLimitReachedAsync dereference it directly,
        /// so they need the three-argument constructor.
        /// </summary>
        private readonly EditableOrderDraft _editableOrderDraft;

        /// <summary>
        /// Null when the one-argument constructor was used. When set, it selects customer-specific
        /// budgets and adds listing-based product sorting.
        /// </summary>
        private readonly Customer _customer;

        /// <summary>
        /// Caches for Begin and End. They are filled on first read and never reset, so later
        /// changes to the wrapped campaign's periods are not seen by this instance.
        /// </summary>
        private DateTime? _campaignStartTime;
        private DateTime? _campaignEndTime;

        /// <summary>
        /// Cached results of the two quantity-mode methods. A field stays null when no branch
        /// assigns it, so that method recomputes on every call.
        /// </summary>
        private CampaignProductAllowMaxQuantitiesMode? _campaignProductAllowMaxQuantitiesMode;
        private CampaignConditionOrderMinQuantitiesMode? _campaignConditionOrderMinQuantitiesMode;

        /// <summary>
        /// Raised by RaiseTotalQuantityChangedEvent through the session's UI context.
        /// </summary>
        public EventHandler AppliedInOrderChanged;

        /// <summary>
        /// Builds a wrapper with no draft or customer. In that case IsAppliedInOrderAsync returns
        /// false, GetOrderedCampaignAsync returns null and PrepareForEditCampaignOrderAsync throws.
        /// </summary>
        internal Campaign(BlCampaigns.Campaign campaign)
        {
            _campaign = campaign;
        }

        /// <summary>
        /// Chains to the one-argument constructor to set _campaign, then stores the draft and
        /// customer used by the order-related methods.
        /// </summary>
        internal Campaign(BlCampaigns.Campaign campaign, EditableOrderDraft editableOrderDraft, Customer customer)
            : this(campaign)
        {
            _editableOrderDraft = editableOrderDraft;
            _customer = customer;
        }

        public CampaignType Type
        {
            // A plain cast, so the business-layer enum value is mapped by its number, not by its
            // name.
            get { return (Ixritec.ApplicationLayer.Campaigns.CampaignType)_campaign.Type; }
        }

        public SalesFolderPresenter SalesFolderPresenter
        {
            get
            {
                // Builds a new presenter on every read, bound to the session's current user at
                // that moment.
                return new SalesFolderPresenter(ApplicationSessionContext.Instance.CurrentUser, this);
            }
        }

        public int CampaignInternalId
        {
            get { return _campaign.CampaignInternalId; }
        }

        public OcbSalesFolderPresenter OcbSalesFolderPresenter
        {
            get
            {
                return new OcbSalesFolderPresenter(ApplicationSessionContext.Instance.CurrentUser, this);
            }
        }

        /// <summary>
        /// Not derived from the wrapped campaign; it is assigned internally from elsewhere and is
        /// null until then.
        /// </summary>
        public ColorPalette ColorType { get; internal set; }

        /// <summary>
        /// The attributes describe a limit of 14 digits with 4 decimal places. The getter only
        /// passes the stored value through and does not check it.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField1
        {
            get { return _campaign.DecimalField1; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField2
        {
            get { return _campaign.DecimalField2; }
        }

        public DateTime Begin
        {
            get
            {
                // Computed lazily on first access and reused afterwards.
                if (!_campaignStartTime.HasValue)
                {
                    // The wholesaler and planning starts count only when their period also has an
                    // end, while the in-store start counts on its own. For example, with in-store
                    // start day 10, wholesaler days 1–20 and a planning start of day 5 with no
                    // end, the planning start is ignored and Begin is day 1.
                    _campaignStartTime = GetMinDatetTime(this.InStorePeriodStart,
                        this.WholesalerBuyingPeriodStart.HasValue && this.WholesalerBuyingPeriodEnd.HasValue
                                ? this.WholesalerBuyingPeriodStart.Value
                                : (DateTime?)null, this.PlanningPeriodStart.HasValue && this.PlanningPeriodEnd.HasValue
                                                      ? this.PlanningPeriodStart.Value
                                                      : (DateTime?)null);
                }

                // When none of the three candidates qualifies, GetMinDatetTime returns null and
                // .Value throws InvalidOperationException. The cache stays empty, so the next read
                // tries again.
                return _campaignStartTime.Value;
            }
        }

        public DateTime End
        {
            get
            {
                if (!_campaignEndTime.HasValue)
                {
                    // Mirrors Begin: the in-store end counts alone, and the other two ends count
                    // only when their period also has a start. For example, in-store end day 30
                    // and wholesaler days 1–20 give End day 30.
                    _campaignEndTime = GetMaxDatetTime(this.InStorePeriodEnd,
                        this.WholesalerBuyingPeriodEnd.HasValue && this.WholesalerBuyingPeriodStart.HasValue
                                ? this.WholesalerBuyingPeriodEnd.Value
                                : (DateTime?)null, this.PlanningPeriodEnd.HasValue && this.PlanningPeriodStart.HasValue
                                                      ? this.PlanningPeriodEnd.Value
                                                      : (DateTime?)null);
                }

                // Throws InvalidOperationException when no end qualifies, for the same reason as
                // Begin.
                return _campaignEndTime.Value;
            }
        }

        public string Name
        {
            get { return _campaign.Name; }
        }

        public string Note
        {
            get { return _campaign.Note; }
        }

        public DateTime? InStorePeriodStart
        {
            get { return _campaign.InStorePeriodStart; }
        }

        public DateTime? InStorePeriodEnd
        {
            get { return _campaign.InStorePeriodEnd; }
        }

        public DateTime? WholesalerBuyingPeriodStart
        {
            get { return _campaign.WholesalerBuyingPeriodStart; }
        }

        public DateTime? WholesalerBuyingPeriodEnd
        {
            get { return _campaign.WholesalerBuyingPeriodEnd; }
        }

        public DateTime? PlanningPeriodStart
        {
            get { return _campaign.PlanningPeriodStart; }
        }

        public DateTime? PlanningPeriodEnd
        {
            get { return _campaign.PlanningPeriodEnd; }
        }

        public string TextField1
        {
            get { return _campaign.TextField1; }
        }

        public string TextField2
        {
            get { return _campaign.TextField2; }
        }

        public int? IntegerField1
        {
            get { return _campaign.IntegerField1; }
        }

        public int? IntegerField2
        {
            get { return _campaign.IntegerField2; }
        }

        /// <summary>
        /// Maximum number of times this campaign can be used per customer.
        /// Returns null if there is no such limitation.
        /// </summary>
        public int? MaximalUsagePerCustomer
        {
            get { return _campaign.MaximalUsagePerCustomer; }
        }

        public bool IsWizardAllowed
        {
            get { return _campaign.IsWizardAllowed; }
        }

        #region Internal Properties

        /// <summary>
        /// Gives other application-layer classes access to the wrapped business object. Equals and
        /// the usage counts also go through it.
        /// </summary>
        internal BlCampaigns.Campaign BlCampaign
        {
            get { return _campaign; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Get information how will be product quanity validate.
        /// </summary>
        /// <returns></returns>
        public async Task<CampaignProductAllowMaxQuantitiesMode> GetCampaignProductAllowMaxQuantitiesModeAsync()
        {
            // Computed only once a branch below assigns the field.
            if (!_campaignProductAllowMaxQuantitiesMode.HasValue)
            {
                // The lambda writes straight into the cached field, and the value is read only
                // after the await.
                await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    BlCampaigns.CampaignProductGroupCollection groupsCollection = _campaign.CampaignProductGroups;
                    // The groups must be loaded before All and Count are evaluated on them.
                    groupsCollection.LoadItems();

                    // (a) pokud ani u jedné grupy není maximální množství, pak žádný produkt není omezován na maximální množství
                    if (groupsCollection.All(x => !x.MaximalQuantity.HasValue))
                    {
                        _campaignProductAllowMaxQuantitiesMode = CampaignProductAllowMaxQuantitiesMode.None;
                        return;
                    }

                    // (b) pokud existuje pouze jedna grupa, kterýmá
                    // zadaného maximální počet kusů, pak jsou produkty v této grupě omezovány na zadané maximální množství 
                    if (groupsCollection.Count == 1)
                    {
                        _campaignProductAllowMaxQuantitiesMode = CampaignProductAllowMaxQuantitiesMode.OneGroup;
                        return;
                    }

                    // (c) v ostatních případech produkty ve všech grupách jsou omezovány na maximální zadaný multiplicity v závistlosti od nastavení kampaně
                    switch (_campaign.FulfillmentUsageType)
                    {
                        case BlCampaigns.CampaignFulfillmentUsageType.OneGroup:
                            _campaignProductAllowMaxQuantitiesMode = CampaignProductAllowMaxQuantitiesMode.PerEachGroup;
                            return;
                        case BlCampaigns.CampaignFulfillmentUsageType.AllGroups:
                            _campaignProductAllowMaxQuantitiesMode = CampaignProductAllowMaxQuantitiesMode.PerWholeCampaign;
                            return;
                    }
                });
            }

            return _campaignProductAllowMaxQuantitiesMode.GetValueOrDefault();
        }

        /// <summary>
        /// Get information how will be condition quanity validate.
        /// </summary>
        /// <returns></returns>
        public async Task<CampaignConditionOrderMinQuantitiesMode> GetCampaignConditionOrderMinQuantitiesModeAsync()
        {
            // (a) podle nastavení je nutné splnit buď pouze jednu group nebo všechny.
            if (!_campaignConditionOrderMinQuantitiesMode.HasValue)
            {
                // Written inside the scheduled lambda and read after the await.
                int countGroup = 0;

                await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    BlCampaigns.CampaignConditionGroupCollection groupsCollection = _campaign.CampaignConditionGroups;
                    countGroup = groupsCollection.LoadItems().Count();
                });

                // A single group always gives OneGroup, whatever ConditionsMetByType says. Zero
                // groups fall through to the switch like any other count.
                if (countGroup == 1)
                {
                    _campaignConditionOrderMinQuantitiesMode = CampaignConditionOrderMinQuantitiesMode.OneGroup;
                }
                else
                {
                    // An unhandled ConditionsMetByType leaves the field null, so the enum default
                    // is returned and the value is recomputed on the next call.
                    switch (_campaign.ConditionsMetByType)
                    {
                        case BlCampaigns.CampaignConditionsMetByType.AllGroups:
                            _campaignConditionOrderMinQuantitiesMode = CampaignConditionOrderMinQuantitiesMode.AllGroups;
                            break;
                        case BlCampaigns.CampaignConditionsMetByType.EitherGroup:
                            _campaignConditionOrderMinQuantitiesMode = CampaignConditionOrderMinQuantitiesMode.EitherGroup;
                            break;
                    }
                }
            }

            return _campaignConditionOrderMinQuantitiesMode.GetValueOrDefault();
        }

        /// <summary>
        /// Get the number of times this campaign has been used per customer,
        /// including uses in the current order draft.
        /// Returns null if there is no such limitation.
        /// </summary>
        public async Task<int?> GetUsagePerCustomerAsync(Customer customer)
        {
            // Stays null when the campaign has no per-customer limit, so callers can tell "no
            // limit" apart from "zero uses".
            int? usagePerCustomer = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (this.MaximalUsagePerCustomer.HasValue)
                {
                    // Draft může mít aplikováno kampaň N-krát (více kampaní, či opakovaně uplatňované kampaně)
                    int numberUsedPerCampaignInDraft = _editableOrderDraft != null ? _editableOrderDraft.BlOrderDraft.GetNumberOfUsesPerCampaign(BlCampaign) : 0;

                    // Uses the customer passed in, not _customer, and that customer must not be
                    // null. For example, 2 earlier uses plus 3 applications in the draft give 5.
                    usagePerCustomer = BlCampaign.GetNumberOfUsesPerCustomer(customer.BlCustomer) + numberUsedPerCampaignInDraft;
                }
            });

            return usagePerCustomer;
        }

        /// <summary>
        /// Get a percentage of usage this campaign per customer.
        /// Returns null if there is no such limitation.
        /// </summary>
        public async Task<double?> GetUsagePercentagePerCustomerAsync(Customer customer)
        {
            double? percentage = null;

            // GetUsagePerCustomerAsync already returns null without a limit. Both values are still
            // checked so that .Value below is only read when present.
            int? usagePerCustomer = await this.GetUsagePerCustomerAsync(customer);

            if (this.MaximalUsagePerCustomer.HasValue && usagePerCustomer.HasValue)
            {
                // Multiplying by 1.0 forces floating-point division. For example, 5 uses with a
                // limit of 4 gives 125, so results above 100 are possible. A limit of 0 gives
                // Infinity or NaN instead of an exception.
                percentage = (1.0 * usagePerCustomer.Value / this.MaximalUsagePerCustomer.Value) * 100;
            }

            return percentage;
        }

        /// <summary>
        /// Get collection of campaign budgets.
        /// </summary>
        public async Task<CollectionPresenter<CampaignBudget>> GetBudgetsAsync()
        {
            // Without the view-budgets permission nothing is loaded, and an empty, non-null
            // collection is returned.
            bool isAllowed = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewBudgetsAsync();

            var budgets = new List<CampaignBudget>();

            if (isAllowed)
            {
                await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    // The commitment and spendings are filled only in the draft branch. Otherwise
                    // CampaignBudget.Create receives null and an empty list.
                    BLBudgets.EditableCommitment commitment = null;
                    var spendings = new List<BLBudgets.BudgetSpending>();
                    IEnumerable<BLBudgets.Budget> buds;

                    // The budget source is chosen in this order: draft budgets, then budgets for
                    // the current user and customer, then budgets for the current user alone.
                    if (_editableOrderDraft != null)
                    {
                        buds = _campaign.GetBudgetsForOrder(_editableOrderDraft.BlOrderDraft);
                        commitment = _editableOrderDraft.BlOrderDraft.Commitment;

                        // The spendings are loaded and copied into a list, so each created budget
                        // sees the same snapshot.
                        var budgetSpendings = _editableOrderDraft.BlOrderDraft.GetBudgetSpendings(false);
                        budgetSpendings.LoadItems();
                        spendings = budgetSpendings.ToList();
                    }
                    else if (_customer != null)
                    {
                        buds = _campaign.GetBudgetsForUserAndCustomer(ApplicationSessionContext.Instance.CurrentUser.BlUser, _customer.BlCustomer);
                    }
                    else
                    {
                        buds = _campaign.GetBudgetsForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    }

                    foreach (BLBudgets.Budget bud in buds)
                    {
                        CampaignBudget budgetForUser = CampaignBudget.Create(this, bud, _editableOrderDraft != null ? _editableOrderDraft.BlOrderDraft : null, commitment, spendings);

                        // Insertion sort, ascending by AvailableAmount: the new budget goes right
                        // after the last one with a smaller amount, or at the front when there is
                        // none. For example, inserting 15 into [10, 20] gives [10, 15, 20]. With
                        // equal amounts, inserting 20 into [10, 20] puts the new budget before the
                        // existing 20.
                        CampaignBudget lastSmallerBudget = budgets.LastOrDefault(x => x.AvailableAmount < budgetForUser.AvailableAmount);
                        budgets.Insert((lastSmallerBudget != null ? budgets.IndexOf(lastSmallerBudget) + 1 : 0), budgetForUser);
                    }
                });
            }

            return new CollectionPresenter<CampaignBudget>(budgets);
        }

        /// <summary>
        /// Check if the campaign is applied in current order
        /// </summary>
        public async Task<bool> IsAppliedInOrderAsync()
        {
            bool result = false;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Always false when no draft was given.
                result = _editableOrderDraft != null ? _editableOrderDraft.BlOrderDraft.IsAppliedCampaign(_campaign) : false;
            });

            return result;
        }

        /// <summary>
        /// Get number of campaign products.
        /// </summary>
        public async Task<int> GetProductsCountAsync()
        {
            // Sums the products of every group with no deduplication, so a product listed in two
            // groups counts twice.
            int count = 0;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                BlCampaigns.CampaignProductGroupCollection groupsCollection = _campaign.CampaignProductGroups;
                groupsCollection.LoadItems();

                foreach (BlCampaigns.CampaignProductGroup group in groupsCollection)
                {
                    BlCampaigns.CampaignProductCollection campaignProductsCollection = group.CampaignProducts;
                    campaignProductsCollection.LoadItems();

                    count = count + campaignProductsCollection.Count();
                }
            });

            return count;
        }

        /// <summary>
        /// Get number of campaign customers.
        /// </summary>
        public async Task<int> GetCustomersCountAsync()
        {
            int count = 0;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Without a customer group, an empty new collection is loaded with the same
                // filter. Unlike GetCampaignCustomersAsync, the campaign filter is applied here
                // whether or not the campaign has a territory.
                BLCustomers.CustomerCollection customerCollection = _campaign.CustomerGroup != null ? _campaign.CustomerGroup.Customers : new BLCustomers.CustomerCollection();
                BLCustomers.CustomerCollectionFilterBuilder customerCollectionFilterBuilder = new BLCustomers.CustomerCollectionFilterBuilder();

                customerCollectionFilterBuilder.FilterCustomersFromCampaings(new[] { _campaign });
                customerCollection.LoadItems(customerCollectionFilterBuilder);

                count = customerCollection.Count();
            });

            return count;
        }

        /// <summary>
        /// Get campaign product presenter
        /// </summary>
        public async Task<CampaignProductPresenter> GetCampaignProductPresenterAsync()
        {
            CampaignProductPresenter presenter = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Built on the scheduler. The draft may be null when this wrapper has none.
                presenter = new CampaignProductPresenter(_campaign, _editableOrderDraft);
            });

            return presenter;
        }

        /// <summary>
        /// Get campaign condition presenter
        /// </summary>
        public async Task<CampaignConditionPresenter> GetCampaignConditionPresenter()
        {
            CampaignConditionPresenter presenter = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // UnitName is read from the condition-group collection inside the scheduled work.
                presenter = new CampaignConditionPresenter(_campaign, _editableOrderDraft, _campaign.CampaignConditionGroups.UnitName);
            });

            return presenter;
        }

        /// <summary>
        /// Get collection of campaign products.
        /// </summary>
        public async Task<CollectionPresenter<CampaignProduct>> GetCampaignProductsAsync()
        {
            CollectionPresenter<CampaignProduct> products = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                var productsList = new List<CampaignProduct>();

                BlCampaigns.CampaignProductGroupCollection groupsCollection = _campaign.CampaignProductGroups;
                groupsCollection.LoadItems();

                foreach (BlCampaigns.CampaignProductGroup group in groupsCollection)
                {
                    BlCampaigns.CampaignProductCollection campaignProductsCollection = group.CampaignProducts;

                    // A new sorting is built per group, so products stay grouped in group order
                    // and are sorted only within each group. The sort is by customer listing
                    // first, when a customer is known, then by product name.
                    var sorting = new BlCampaigns.CampaignProductSortingBuilder();
                    if (_customer != null)
                    {
                        sorting.AddSortingByListing(_customer.BlCustomer, Infra.SortingDirection.Ascending);
                    }

                    sorting.AddSortingByProductName(Infra.SortingDirection.Ascending);
                    campaignProductsCollection.LoadItems(sorting);

                    foreach (BlCampaigns.CampaignProduct campaignProduct in campaignProductsCollection)
                    {
                        // Each product is wrapped together with its group and the draft, which may
                        // be null.
                        productsList.Add(new CampaignProduct(_editableOrderDraft, group, campaignProduct));
                    }
                }

                products = new CollectionPresenter<CampaignProduct>(productsList);
            });

            return products;
        }

        /// <summary>
        /// Get collection of campaign customers.
        /// </summary>
        public async Task<CollectionPresenter<CampaignCustomer>> GetCampaignCustomersAsync()
        {
            CollectionPresenter<CampaignCustomer> customers = null;

            // Awaited before scheduling because the sales teams come from a separate async call.
            // They feed the visit-priority sort below.
            CollectionPresenter<SalesTeam> allSalesTeams = await ApplicationSessionContext.Instance.CurrentUser.GetSalesTeamsForUserOnlyAsync();

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Fetched once and passed to the sort rather than looked up per customer.
                BLCustomers.CustomerVisitPriorityData priorityData = BLCustomers.Customer.GetVisitPriorityData();

                BLCustomers.CustomerCollection BlCustomers = _campaign.CustomerGroup != null ? _campaign.CustomerGroup.Customers : new BLCustomers.CustomerCollection();

                var filter = new BLCustomers.CustomerCollectionFilterBuilder();
                // The campaign filter is added only when the campaign has a territory. Otherwise
                // every customer of the group is loaded unfiltered.
                if (_campaign.Territory != null)
                {
                    filter.FilterCustomersFromCampaings(new[] { _campaign });
                }

                var sorting = new BLCustomers.CustomerSortingBuilder();
                // Sorts by visit priority for the current user and their sales teams, highest
                // first. Name ascending breaks ties.
                sorting.AddSortingByVisitPriority(ApplicationSessionContext.Instance.CurrentUser.BlUser, allSalesTeams.Select((x) => x.BlSalesTeam), Infra.SortingDirection.Descending, priorityData);
                sorting.AddSortingByName(Infra.SortingDirection.Ascending);

                BlCustomers.LoadItems(filter, sorting);

                var customerList = new List<CampaignCustomer>();
                foreach (BLCustomers.Customer customer in BlCustomers)
                {
                    customerList.Add(new CampaignCustomer(customer, null));
                }

                customers = new CollectionPresenter<CampaignCustomer>(customerList);
            });

            return customers;
        }

        /// <summary>
        /// Gets a list of reasons the campaign cannot be edited currently.
        /// </summary>
        public async Task<CollectionPresenter<CampaignValidationBeforeEditResult>> GetFailedValidationsBeforeEditAsync()
        {
            // The validator receives the customer but not the draft.
            var validation = new CampaignValidationBeforeEdit(this, _customer);
            return await validation.GetFailedValidationsBeforeEditAsync();
        }

        /// <summary>
        /// Prepares campaign for order edit. There must be open order and campaign should be valid to edit.
        /// </summary>
        public async Task<EditableCampaignOrder> PrepareForEditCampaignOrderAsync()
        {
            // With no draft, this throws before any validation runs. Only Error-type results block
            // editing; other result types are allowed.
            if ((_editableOrderDraft == null) || (await GetFailedValidationsBeforeEditAsync()).Any((x) => x.Type.Equals(App.Infrastructure.ValidationResultType.Error)))
            {
                throw new InvalidOperationException("Campaign is not for edit");
            }

            // A campaign that disallows the wizard can still be edited when it is already applied
            // in the order. Only a disallowed, not-yet-applied campaign is rejected.
            if (!_campaign.IsWizardAllowed && !(await this.IsAppliedInOrderAsync()))
            {
                throw new InvalidOperationException("Campaign wizard is not allowed");
            }

            return new EditableCampaignOrder(this, _editableOrderDraft);
        }

        /// <summary>
        /// If the campaign is applied in the order, exposes it.  If not, returns null.
        /// </summary>
        /// <remarks>
        /// The purpose of this method is to hide entirely the portion of a GUI that may display campaign conditions.
        /// That is, if the campaign is ordered, we'll get the object of this class to display relevant information there.
        /// Otherwise we assume this UI widget will just display a "No Conditions" message in place of the "Campaign Conditions" widget.
        /// </remarks>
        public async Task<ReadOnlyCampaignOrder> GetOrderedCampaignAsync()
        {
            // Also null when there is no draft, because IsAppliedInOrderAsync returns false then.
            return (await IsAppliedInOrderAsync()) ? new ReadOnlyCampaignOrder(this, _editableOrderDraft) : null;
        }

        /// <summary>
        /// Every label getter reads a static property of the business-layer Campaign class, so the
        /// value is the same for all instances. The read still goes through the scheduler like the
        /// other business-layer access.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.Codelist1Label;
            });

            return result;
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.Codelist2Label;
            });

            return result;
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.Codelist3Label;
            });

            return result;
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.Codelist4Label;
            });

            return result;
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.Codelist5Label;
            });

            return result;
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.Codelist6Label;
            });

            return result;
        }

        public async Task<string> GetTextField1LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.TextField1Label;
            });

            return result;
        }

        public async Task<string> GetTextField2LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.TextField2Label;
            });

            return result;
        }

        public async Task<string> GetIntegerField1LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.IntegerField1Label;
            });

            return result;
        }

        public async Task<string> GetIntegerField2LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.IntegerField2Label;
            });

            return result;
        }

        public async Task<string> GetDecimalField1LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.DecimalField1Label;
            });

            return result;
        }

        public async Task<string> GetDecimalField2LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = Ixritec.BusinessLayer.Campaigns.Campaign.DecimalField2Label;
            });

            return result;
        }

        /// <summary>
        /// A non-Campaign argument gives false. Otherwise reference equality via base.Equals is the
        /// fallback, replaced by a CampaignInternalId comparison when both wrapped campaigns exist.
        /// For example, two wrappers over different business objects with the same id are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;

            Campaign camp = obj as Campaign;
            if (camp != null)
            {
                isEqual = base.Equals(obj);
                if (this.BlCampaign != null && camp.BlCampaign != null)
                {
                    isEqual = this.BlCampaign.CampaignInternalId == camp.BlCampaign.CampaignInternalId;
                }
            }

            return isEqual;
        }

        /// <summary>
        /// Null when the campaign has no type assigned.
        /// </summary>
        public async Task<CodelistItem> GetCampaignTypeAsync()
        {
            CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_campaign.CampaignType != null)
                {
                    result = new CodelistItem(_campaign.CampaignType);
                }
            });

            return result;
        }

        /// <summary>
        /// Null when the campaign has no customer group. Otherwise the group is wrapped on the
        /// scheduler.
        /// </summary>
        public async Task<CustomerGroup> GetCustomerGroupAsync()
        {
            CustomerGroup result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_campaign.CustomerGroup != null)
                {
                    result = new CustomerGroup(_campaign.CustomerGroup);
                }
            });

            return result;
        }

        /// <summary>
        /// Each codelist value getter returns null when that value is unset, and otherwise a new
        /// CodelistItem wrapper on every call.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_campaign.Codelist1Value != null)
                {
                    result = new CodelistItem(_campaign.Codelist1Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_campaign.Codelist2Value != null)
                {
                    result = new CodelistItem(_campaign.Codelist2Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_campaign.Codelist3Value != null)
                {
                    result = new CodelistItem(_campaign.Codelist3Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_campaign.Codelist4Value != null)
                {
                    result = new CodelistItem(_campaign.Codelist4Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_campaign.Codelist5Value != null)
                {
                    result = new CodelistItem(_campaign.Codelist5Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_campaign.Codelist6Value != null)
                {
                    result = new CodelistItem(_campaign.Codelist6Value);
                }
            });

            return result;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The handler is copied to a local so the null check and the call see the same delegate.
        /// The call is posted to the UI context, so handlers run later rather than inside this
        /// method.
        /// </summary>
        internal void RaiseTotalQuantityChangedEvent()
        {
            var eventHandler = AppliedInOrderChanged;

            if (eventHandler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => eventHandler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Compares against the business-layer enum directly, not the cast value exposed by Type.
        /// </summary>
        internal bool IsMultiplicatedCampaign()
        {
            return _campaign.Type == BlCampaigns.CampaignType.Multiplicated;
        }

        /// <summary>
        /// Dereferences the draft without a check, so this requires the three-argument constructor.
        /// </summary>
        internal async Task<int> GetNumberOfUsesPerCampaignAsync()
        {
            int result = 0;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = _editableOrderDraft.BlOrderDraft.GetNumberOfUsesPerCampaign(_campaign);
            });

            return result;
        }

        /// <summary>
        /// Returns false straight away when there is no per-customer limit. Otherwise it uses both
        /// _customer and the draft, neither of which may be null.
        /// </summary>
        internal async Task<bool> IsCustomerLimitReachedAsync()
        {
            bool result = false;

            if (this.MaximalUsagePerCustomer.HasValue)
            {
                await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    int usagePerCustomer = _campaign.GetNumberOfUsesPerCustomer(_customer.BlCustomer);
                    // A draft that reports no value counts as 1 use.
                    int maxOrderCampaignProduct = _editableOrderDraft.BlOrderDraft.GetMaxCampaignProduct(_campaign) ?? 1;

                    // For example, 3 earlier uses plus a draft maximum of 2 against a limit of 5
                    // gives 5 >= 5, so the limit counts as reached.
                    result = usagePerCustomer + maxOrderCampaignProduct >= _campaign.MaximalUsagePerCustomer;
                });
            }

            return result;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Nulls are dropped first. Min over an empty sequence of nullable values returns null
        /// instead of throwing, which is how Begin sees "no date".
        /// </summary>
        private static DateTime? GetMinDatetTime(params DateTime?[] dateTimes)
        {
            return dateTimes.Where((x) => x.HasValue).Min();
        }

        /// <summary>
        /// Same as GetMinDatetTime but takes the latest date. It returns null when every input is
        /// null.
        /// </summary>
        private static DateTime? GetMaxDatetTime(params DateTime?[] dateTimes)
        {
            return dateTimes.Where((x) => x.HasValue).Max();
        }

        #endregion
    }
}
