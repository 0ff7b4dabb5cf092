/*
 * Loads a customer's order templates, order drafts and final orders from the business-layer
 * customer, wraps them in presentation objects, and keeps its cached lists in step with later
 * changes. HookEvents gives each OrderDraft four async callbacks and each FinalOrder a
 * LastChangedChanged subscription. These route to AddAsync, MoveAsync and RemoveAsync, which
 * reload the business collection to find the item's position, update the cached list and raise the
 * Added, Moved or Removed event through PostInUiContext. Each loading method unhooks the previous
 * wrappers before replacing them, and Dispose unhooks and clears everything. The filter and sort
 * chosen in GetFinalOrdersListPresenterAsync are stored and reused so later final-order positions
 * match the displayed list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrdersPresenter : IDisposable
    {
        #region Private fields

        /// <summary>
        /// Customer whose business-layer object supplies every collection loaded here and receives
        /// every AddOrder call.
        /// </summary>
        private readonly Customer _customer;
        /// <summary>
        /// Chooses trip-based or activity-based AddOrder in CreateNewOrderDraft, and is passed to
        /// every wrapper created here.
        /// </summary>
        private readonly bool _isOutsideActivity;

        /// <summary>
        /// Stays null until GetOrderTemplatesAsync runs; GetSuspendedEditableOrderAsync loads it on
        /// demand while it is null.
        /// </summary>
        private List<OrderTemplate> _orderTemplates;
        /// <summary>
        /// Stays null until a GetOrderDraftsAsync overload runs; while null, AddAsync, MoveAsync
        /// and RemoveAsync skip their list updates for drafts.
        /// </summary>
        private List<OrderDraft> _orderDrafts;
        /// <summary>
        /// Drafts made by CreateNewOrderDraftAsync. They are held here only so Dispose can unhook
        /// them.
        /// </summary>
        private List<OrderDraft> _newOrderDrafts;
        /// <summary>
        /// Filter built by the last GetFinalOrdersListPresenterAsync call. AddAsync and MoveAsync
        /// reuse it so that reloaded indexes refer to the same filtered list; while it is null they
        /// load the unfiltered collection.
        /// </summary>
        private FinalOrderCollectionFilterBuilder _finalOrderFilter;

        /// <summary>
        /// Presenter returned by the most recent GetFinalOrdersListPresenterAsync call; final-order
        /// inserts and moves are applied to its LoadedFinalOrders.
        /// </summary>
        private FinalOrdersListPresenter _finalOrdersListPresenter;
        /// <summary>
        /// Every final-orders presenter created so far, including the current one; Dispose unhooks
        /// and disposes each of them.
        /// </summary>
        private List<FinalOrdersListPresenter> _finalOrdersListPresenters;
        /// <summary>
        /// Stored sort choice: true maps to FinalOrderSorting.DeliveryDate, false to CreationDate,
        /// whenever final orders are reloaded.
        /// </summary>
        private bool _finalOrderSortByDeliveryDate;

        #endregion

        #region Events

        public event EventHandler<CollectionItemAddEventArgs<FinalOrder>> FinalOrderAdded;

        public event EventHandler<CollectionItemMoveEventArgs<FinalOrder>> FinalOrderMoved;

        public event EventHandler<CollectionItemAddEventArgs<OrderDraft>> OrderDraftAdded;

        public event EventHandler<CollectionItemMoveEventArgs<OrderDraft>> OrderDraftMoved;

        public event EventHandler<CollectionItemRemoveEventArgs<OrderDraft>> OrderDraftRemoved;

        #endregion

        #region Constructor

        /// <summary>
        /// Only the two lists that are appended to are created here; the other cached lists stay
        /// null until their loader runs.
        /// </summary>
        internal OrdersPresenter(Customer customer, bool isOutsideActivity)
        {
            _customer = customer;
            _isOutsideActivity = isOutsideActivity;

            _newOrderDrafts = new List<OrderDraft>();
            _finalOrdersListPresenters = new List<FinalOrdersListPresenter>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns filters for final orders. Useful for filters
        /// </summary>
        public async Task<CollectionPresenter<Filters.FinalOrder.FinalOrderFilter>> GetAvailableFinalOrderFiltersAsync()
        {
            // Delegates to the static FinalOrdersListPresenter.GetAvailableFiltersAsync for this
            // customer.
            return await FinalOrdersListPresenter.GetAvailableFiltersAsync(_customer);
        }

        public async Task<FinalOrdersListPresenter> GetFinalOrdersListPresenterAsync(string searchText, bool onlyMyFinalOrders = false, bool sortByDeliveryDate = false, IEnumerable<Filters.FinalOrder.FinalOrderFilter> filters = null)
        {
            // The filter and sort are stored before loading so later AddAsync and MoveAsync
            // reloads use the same criteria. For example, sortByDeliveryDate true makes them sort
            // by DeliveryDate.
            _finalOrderFilter = InitFinalOrderFilter(searchText, onlyMyFinalOrders, filters);
            _finalOrderSortByDeliveryDate = sortByDeliveryDate;

            // The old presenter's final orders are unhooked first, so their LastChangedChanged no
            // longer calls MoveAsync, which works on the new presenter's list.
            if (_finalOrdersListPresenter != null)
            {
                UnhookEvents(_finalOrdersListPresenter.LoadedFinalOrders);
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                var finalOrderColection = _customer.BlCustomer.FinalOrders;
                finalOrderColection.LoadItems(_finalOrderFilter, _finalOrderSortByDeliveryDate ? FinalOrderSorting.DeliveryDate : FinalOrderSorting.CreationDate);

                // CreateFinalOrder is passed as the wrapper factory, so every final order the new
                // presenter wraps is hooked when it is created. The previous presenter is not
                // disposed here; Dispose handles all of them.
                _finalOrdersListPresenter = new FinalOrdersListPresenter(finalOrderColection, CreateFinalOrder);
                _finalOrdersListPresenters.Add(_finalOrdersListPresenter);
            });

            return _finalOrdersListPresenter;
        }

        public async Task<CollectionPresenter<OrderTemplate>> GetOrderTemplatesAsync()
        {
            // UnhookEvents tolerates null, so the first call passes through. Later calls detach
            // and free the callbacks of the templates about to be replaced.
            UnhookEvents(_orderTemplates);

            await CustomTaskScheduler.Schedule(() =>
            {
                var orderTemplateCollectionBl = _customer.BlCustomer.GetOrderTemplates(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                orderTemplateCollectionBl.LoadItems();
                
                // Each template gets DraftCreated, so drafts created from a template are hooked
                // into this presenter.
                _orderTemplates = orderTemplateCollectionBl.Select(x => new OrderTemplate(x, _customer, _isOutsideActivity, DraftCreated)).ToList();
            });

            // Hooking runs after the scheduled load completes, once _orderTemplates holds the new
            // list.
            HookEvents(_orderTemplates);

            return new CollectionPresenter<OrderTemplate>(_orderTemplates);
        }

        public async Task<CollectionPresenter<OrderDraft>> GetOrderDraftsAsync()
        {
            // No activity or creator filter, so all drafts returned for the current user are
            // loaded.
            return await GetOrderDraftsAsync(false, null);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetAvailableOrderTypesAsync()
        {
            // Assigned inside the scheduled work and read only after the await has finished.
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = _customer.BlCustomer.GetAvailableOrderTypes(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            });

            return await result.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Pairs the order type with each sales team that the filter keeps for the current user and
        /// this customer. The result is empty when no team matches.
        /// </summary>
        public async Task<CollectionPresenter<OrderTypeSTData>> GetAvailableOrderTypesSTDataForNewDraftAsync(CodelistItem orderType)
        {
            var resultCol = new List<OrderTypeSTData>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var availableSalesTeamCollection = orderType.BlCodelistItem.SalesTeams;
                var filterBuilder = new BusinessLayer.SalesTeams.SalesTeamCollectionFilterBuilder();

                filterBuilder.FilterSalesTeamForUserAndCustomer(ApplicationSessionContext.Instance.CurrentUser.BlUser, _customer.BlCustomer);

                availableSalesTeamCollection.LoadItems(filterBuilder);

                resultCol.AddRange(availableSalesTeamCollection.Select(salesTeam => new OrderTypeSTData(orderType, new SalesTeams.SalesTeam(salesTeam), _customer)));
            });

            return new CollectionPresenter<OrderTypeSTData>(resultCol);
        }

        /// <summary>
        /// AddOrder has already run on the business customer before the two checks below throw. If
        /// either check throws, the draft is not hooked or tracked here.
        /// </summary>
        public async Task<EditableOrderDraft> CreateNewOrderDraftAsync(OrderTypeSTData orderTypeSTData)
        {
            // The wrapper gets no source order, and DraftCreated as its callback.
            var orderDraft = await CreateNewOrderDraft(orderTypeSTData, orderDraftBl => new OrderDraft(orderDraftBl, false, _isOutsideActivity, null, DraftCreated));

            // Only failures of type Error stop creation. A result holding only warnings lets the
            // method continue.
            if ((await GetFailedValidationBeforeEditDraftAsync(orderDraft)).Any(x => x.Type == Infrastructure.ValidationResultType.Error))
            {
                throw new InvalidOperationException("Create documents with failed entry validation");
            }

            if (await orderTypeSTData.GetIsOrderingBlockedAsync())
            {
                throw new InvalidOperationException("Create documents for customers with document block is not allowed");
            }

            // The new draft is hooked and added to _newOrderDrafts, not to _orderDrafts. It
            // reaches _orderDrafts only through its OrderDraftCreatedAsyncAction, which calls
            // AddAsync.
            HookEvents(orderDraft);

            _newOrderDrafts.Add(orderDraft);

            return await orderDraft.PrepareForEditAsync(orderTypeSTData);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCancellationReasonPossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Static property of the business Order, read inside the scheduled work like the
                // other business-layer calls.
                result = Ixritec.BusinessLayer.Documents.Orders.Order.CancellationReasonPossibleValues;
            });

            return await result.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Returns true only when the second item of XamarinFormsInitializationInfo is true and the
        /// user's configured order screen mode is QuickOrder. The configuration is not queried when
        /// that flag is false.
        /// </summary>
        public static async Task<bool> IsQuickOrderModeEnabledAsync()
        {
            var result = ApplicationSessionContext.Instance.XamarinFormsInitializationInfo.Item2;
            if (result)
            {
                result = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetOrderScreenModeAsync() == BusinessLayer.Configurations.OrderScreenMode.QuickOrder;
            }

            return result;
        }

        /// <summary>
        /// Unhooks every cached wrapper before clearing its list, so no wrapper keeps calling into
        /// this instance, then disposes the final-orders presenters.
        /// </summary>
        public void Dispose()
        {
            if (_orderTemplates != null)
            {
                UnhookEvents(_orderTemplates);
                _orderTemplates.Clear();
            }

            if (_orderDrafts != null)
            {
                UnhookEvents(_orderDrafts);
                _orderDrafts.Clear();
            }

            if (_newOrderDrafts != null)
            {
                UnhookEvents(_newOrderDrafts);
                _newOrderDrafts.Clear();
            }

            if (_finalOrdersListPresenter != null)
            {
                UnhookEvents(_finalOrdersListPresenter.LoadedFinalOrders);
                _finalOrdersListPresenter.Dispose();
                _finalOrdersListPresenter = null;
            }

            foreach (var finalOrdersPresenter in _finalOrdersListPresenters)
            {
                UnhookEvents(finalOrdersPresenter.LoadedFinalOrders);
                finalOrdersPresenter.Dispose();
            }
            _finalOrdersListPresenters.Clear();
        }

        /// <summary>
        /// Creates a real business draft through AddOrder, with no callbacks, only to run its
        /// pre-edit validation. The wrapper is neither hooked nor tracked.
        /// </summary>
        public async Task<CollectionPresenter<OrderValidationResult<OrderEntryValidationFailure>>> GetFailedValidationBeforeEditAsync(OrderTypeSTData orderTypeSTData)
        {
            var orderDraft = await CreateNewOrderDraft(orderTypeSTData, orderDraftBl => new OrderDraft(orderDraftBl, false, _isOutsideActivity, null, null));

            return await GetFailedValidationBeforeEditDraftAsync(orderDraft);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each filter is added only when requested. With false and null, every draft the business
        /// customer returns for the current user is loaded.
        /// </summary>
        internal async Task<CollectionPresenter<OrderDraft>> GetOrderDraftsAsync(bool onlyMyOrderDrafts, CustomerActivity onlyActivity)
        {
            UnhookEvents(_orderDrafts);

            await CustomTaskScheduler.Schedule(() =>
            {
                var orderDraftCollectionBl = _customer.BlCustomer.GetOrderDrafts(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                var builder = new OrderDraftCollectionFilterBuilder();
                if (onlyActivity != null)
                {
                    builder.FilterOrderDraftsCreatedOnActivity(onlyActivity.CustomerActivityBl);
                }
                if (onlyMyOrderDrafts)
                {
                    builder.FilterOrderDraftsCreatedByUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                }
                orderDraftCollectionBl.LoadItems(builder);

                // The business draft is passed both as the draft and as its own source order.
                _orderDrafts = orderDraftCollectionBl.Select(x => new OrderDraft(x, false, _isOutsideActivity, x, DraftCreated)).ToList();
            });

            HookEvents(_orderDrafts);

            return new CollectionPresenter<OrderDraft>(_orderDrafts);
        }

        /// <summary>
        /// Rebuilds an editable draft from stored string values. It returns null when
        /// temporaryOrderInternalId is null or empty, or when no such draft exists. int.Parse and
        /// bool.Parse throw FormatException on text they cannot parse, so the id strings must be
        /// numeric and orderIsExternalyPriced must read True or False.
        /// </summary>
        public async Task<EditableOrderDraft> GetSuspendedEditableOrderAsync(string temporaryOrderInternalId, string orderInternalId,
            string orderIsExternalyPriced, string orderSourceOrderType, string orderSourceOrderInternalId, ActivityStep activityStep = null)
        {
            EditableOrderDraft result = null;

            if (!string.IsNullOrEmpty(temporaryOrderInternalId))
            {
                var checkIfExistsOrderDraft = false;

                await CustomTaskScheduler.Schedule(() =>
                {
                    checkIfExistsOrderDraft = BusinessLayer.Documents.Orders.OrderDraft.CheckIfExists(temporaryOrderInternalId);
                });

                if (checkIfExistsOrderDraft)
                {
                    BusinessLayer.Documents.Orders.OrderDraft orderDraftBl = null;

                    await CustomTaskScheduler.Schedule(() =>
                    {
                        // An empty orderInternalId gives a null id. The cost center comes from the
                        // activity step's business object when a step is given, and is null
                        // otherwise.
                        orderDraftBl = new BusinessLayer.Documents.Orders.OrderDraft(temporaryOrderInternalId, string.IsNullOrEmpty(orderInternalId) ? null as int? : int.Parse(orderInternalId),
                            bool.Parse(orderIsExternalyPriced), activityStep?.BlActivityStep.CostCenter);
                    });

                    BusinessLayer.Documents.Orders.Order source = null;

                    OrderDraft orderDraft = null;

                    // The source is looked up by the type string. An unrecognised type string, or
                    // an empty source id, leaves source null. Items without an id compare as 0,
                    // because GetValueOrDefault is used.
                    if (!string.IsNullOrEmpty(orderSourceOrderInternalId))
                    {
                        switch (orderSourceOrderType)
                        {
                            case "SourceOrderFinal":
                                if (_finalOrdersListPresenter == null)
                                {
                                    // Loads all final orders with no search text, filters or
                                    // delivery-date sort. This also replaces the stored filter and
                                    // sort used by later final-order updates.
                                    _finalOrdersListPresenter = await GetFinalOrdersListPresenterAsync(null);
                                }

                                var orderFinal = (await _finalOrdersListPresenter.GetAllFinalOrdersAsync()).FirstOrDefault(x => x.OrderInternalId.GetValueOrDefault() == int.Parse(orderSourceOrderInternalId));                            
                                source = orderFinal?.BlFinalOrder;
                                break;
                            case "SourceOrderTemplate":
                                OrderTemplate orderTemplate;
                                // The cached templates are used when already loaded; otherwise
                                // they are loaded, which also caches and hooks them.
                                if (_orderTemplates != null)
                                {
                                    orderTemplate = _orderTemplates.FirstOrDefault(x => x.OrderInternalId.GetValueOrDefault() == int.Parse(orderSourceOrderInternalId));
                                }
                                else
                                {
                                    orderTemplate = (await GetOrderTemplatesAsync()).FirstOrDefault(x => x.OrderInternalId.GetValueOrDefault() == int.Parse(orderSourceOrderInternalId));
                                }
                                source = orderTemplate?.BlOrderTemplate;
                                break;
                            case "SourceOrderDraft":
                                OrderDraft orderDraftForSource;
                                if (_orderDrafts != null)
                                {
                                    orderDraftForSource = _orderDrafts.FirstOrDefault(x => x.OrderInternalId.GetValueOrDefault() == int.Parse(orderSourceOrderInternalId));
                                }
                                else
                                {
                                    orderDraftForSource = (await GetOrderDraftsAsync()).FirstOrDefault(x => x.OrderInternalId.GetValueOrDefault() == int.Parse(orderSourceOrderInternalId));
                                }
                                source = orderDraftForSource?.BlOrderDraft;
                                break;
                        }
                    }

                    // A cached draft is reused only when both it and the business draft have an id
                    // and the ids are equal.
                    if (_orderDrafts != null)
                    {
                        if (orderDraftBl.OrderInternalId.HasValue)
                            orderDraft = _orderDrafts.FirstOrDefault(x => x.OrderInternalId.HasValue && x.OrderInternalId.GetValueOrDefault() == orderDraftBl.OrderInternalId.Value);
                    }

                    // A new wrapper is hooked here. An existing cached one is already hooked and
                    // only gets the new business draft swapped in.
                    if (orderDraft == null)
                    {
                        orderDraft = new OrderDraft(orderDraftBl, false, _isOutsideActivity, source, DraftCreated);
                        HookEvents(orderDraft);
                        result = await orderDraft.PrepareForSuspendedEditableOrder();
                    }
                    else
                    {
                        orderDraft.SetBlOrderDraft(orderDraftBl);
                        result = await orderDraft.PrepareForSuspendedEditableOrder();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Full-text filtering applies only when searchText has non-whitespace content. Each custom
        /// filter then adds itself to the same builder, in sequence order.
        /// </summary>
        private FinalOrderCollectionFilterBuilder InitFinalOrderFilter(string searchText, bool onlyMyFinalOrders, IEnumerable<FinalOrderFilter> filters)
        {
            var builder = new FinalOrderCollectionFilterBuilder();
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                builder.FilterFinalOrdersUsingFulltext(searchText);
            }

            if (onlyMyFinalOrders)
            {
                builder.FilterFinalOrdersCreatedByUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            }

            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    filter.SetFilter(builder);
                }
            }

            return builder;
        }

        /// <summary>
        /// Tolerates a null collection, for lists that have not been loaded yet.
        /// </summary>
        private void HookEvents<T>(IEnumerable<T> collection)
            where T : Order
        {
            if (collection != null)
            {
                foreach (var item in collection)
                {
                    HookEvents(item);
                }
            }
        }

        /// <summary>
        /// Before detaching callbacks, also calls FreeUpOrderDraftCreatedAction on each item.
        /// Tolerates a null list.
        /// </summary>
        private void UnhookEvents<T>(List<T> collection)
            where T : Order
        {
            if (collection != null)
            {
                foreach (var item in collection)
                {
                    item.FreeUpOrderDraftCreatedAction();
                    UnhookEvents(item);
                }
            }
        }

        /// <summary>
        /// Drafts use assignable delegate properties, so hooking twice simply overwrites them.
        /// Final orders use a C# event, where each += adds another subscription. Every HookEvents
        /// on a final order therefore needs a matching UnhookEvents to avoid duplicate MoveAsync
        /// calls.
        /// </summary>
        private void HookEvents(Order order)
        {
            switch (order)
            {
                case OrderDraft orderDraft:
                    orderDraft.OrderDraftCreatedAsyncAction = HandleOrderDraftOnOrderDraftCreatedAsync;
                    orderDraft.OrderDraftDeletedAsyncAction = HandleOrderDraftOnOrderDraftDeletedAsync;
                    orderDraft.LastChangedChangedAsyncAction = HandleOrderDraftOnLastChangedChangedAsync;
                    orderDraft.FinalOrderCreatedAsyncAction = HandleOrderDraftOnFinalOrderCreatedAsync;
                    break;
                case FinalOrder finalOrder:
                    finalOrder.LastChangedChanged += HandleOnFinalOrderLastChangedChanged;
                    break;
            }
        }

        /// <summary>
        /// For final orders, -= removes one subscription of the handler.
        /// </summary>
        private void UnhookEvents(Order order)
        {
            switch (order)
            {
                case OrderDraft orderDraft:
                    orderDraft.OrderDraftCreatedAsyncAction = null;
                    orderDraft.OrderDraftDeletedAsyncAction = null;
                    orderDraft.LastChangedChangedAsyncAction = null;
                    orderDraft.FinalOrderCreatedAsyncAction = null;
                    break;
                case FinalOrder finalOrder:
                    finalOrder.LastChangedChanged -= HandleOnFinalOrderLastChangedChanged;
                    break;
            }
        }

        private async Task HandleOrderDraftOnOrderDraftDeletedAsync(OrderDraft orderDraft)
        {
            await RemoveAsync(orderDraft);
        }

        private async Task HandleOrderDraftOnOrderDraftCreatedAsync(OrderDraft orderDraft)
        {
            await AddAsync(orderDraft);
        }

        private async Task HandleOrderDraftOnLastChangedChangedAsync(OrderDraft orderDraft)
        {
            await MoveAsync(orderDraft);
        }

        private async Task HandleOrderDraftOnFinalOrderCreatedAsync(FinalOrder finalOrder)
        {
            await AddAsync(finalOrder);
        }

        /// <summary>
        /// Must be async void to match the event signature. An exception from MoveAsync is
        /// therefore not returned to the code that raised the event.
        /// </summary>
        private async void HandleOnFinalOrderLastChangedChanged(object sender, System.EventArgs e)
        {
            var finalOrder = (FinalOrder)sender;
            await MoveAsync(finalOrder);
        }

        /// <summary>
        /// Reloads the unfiltered draft collection to find the draft's position by id. For example,
        /// business order [A, B, new] gives index 2. A draft that is not found goes to index 0.
        /// </summary>
        private async Task AddAsync(OrderDraft orderDraft)
        {
            var newIndex = -1;

            await CustomTaskScheduler.Schedule(() =>
            {
                var orderDraftCol = _customer.BlCustomer.GetOrderDrafts(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                orderDraftCol.LoadItems();
                var orderDraftColData = orderDraftCol.ToList();
                newIndex = orderDraftColData.FindIndex(x => x.OrderInternalId == orderDraft.BlOrderDraft.OrderInternalId);
            });

            HookEvents(orderDraft);

            if (newIndex == -1)
            {
                newIndex = 0;
            }

            // The index is clamped to the cached list size. A cached list of 1 item and a found
            // index of 3 inserts at 1.
            if (_orderDrafts != null && newIndex > _orderDrafts.Count)
            {
                newIndex = _orderDrafts.Count;
            }

            // When drafts were never loaded, nothing is inserted, but the event is still raised
            // with the computed index.
            _orderDrafts?.Insert(newIndex, orderDraft);

            // The delegate is copied before posting, so the posted call uses the subscribers
            // present at this point.
            var handler = OrderDraftAdded;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, new CollectionItemAddEventArgs<OrderDraft>(orderDraft, newIndex)));
            }
        }

        /// <summary>
        /// Reloads with the stored filter and sort so the index matches the presenter's list. An
        /// order that the filter excludes gives -1, and then nothing is inserted or raised.
        /// </summary>
        private async Task AddAsync(FinalOrder finalOrder)
        {
            var newIndex = -1;

            await CustomTaskScheduler.Schedule(() =>
            {
                var finalOrderCol = _customer.BlCustomer.FinalOrders;
                if (_finalOrderFilter != null)
                {
                    finalOrderCol.LoadItems(_finalOrderFilter, _finalOrderSortByDeliveryDate ? FinalOrderSorting.DeliveryDate : FinalOrderSorting.CreationDate);
                }
                else
                {
                    finalOrderCol.LoadItems();
                }
                var finalOrderColData = finalOrderCol.ToList();
                newIndex = finalOrderColData.FindIndex(x => x.OrderInternalId == finalOrder.BlFinalOrder.OrderInternalId);
            });

            if (newIndex >= 0)
            {
                if (_finalOrdersListPresenter != null)
                {
                    // Hooking and insertion happen only when a list presenter exists, but
                    // FinalOrderAdded is raised either way.
                    HookEvents(finalOrder);

                    _finalOrdersListPresenter.Insert(finalOrder, newIndex);
                }

                var handler = FinalOrderAdded;
                if (handler != null)
                {
                    ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, new CollectionItemAddEventArgs<FinalOrder>(finalOrder, newIndex)));
                }
            }
        }

        /// <summary>
        /// oldIndex is read from the loaded list before the reload, and newIndex from the reloaded
        /// collection. Both stay -1 when no presenter or loaded list exists.
        /// </summary>
        private async Task MoveAsync(FinalOrder finalOrder)
        {
            var oldIndex = -1;
            var newIndex = -1;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_finalOrdersListPresenter != null && _finalOrdersListPresenter.LoadedFinalOrders != null)
                {
                    var finalOrderCol = _customer.BlCustomer.FinalOrders;
                    oldIndex = _finalOrdersListPresenter.LoadedFinalOrders.FindIndex(x => x.OrderInternalId == finalOrder.BlFinalOrder.OrderInternalId);

                    // We need to reload all data as code block is loaded dynamically in the Getter (thus after loading it's not part of the list and false index is calculated)
                    if (_finalOrderFilter != null)
                    {
                        finalOrderCol.LoadItems(_finalOrderFilter, _finalOrderSortByDeliveryDate ? FinalOrderSorting.DeliveryDate : FinalOrderSorting.CreationDate);
                    }
                    else
                    {
                        finalOrderCol.LoadItems();
                    }
                    
                    var finalOrderColData = finalOrderCol.ToList();
                    newIndex = finalOrderColData.FindIndex(x => x.OrderInternalId == finalOrder.BlFinalOrder.OrderInternalId);
                }
            });

            // The order is unhooked before removal and rehooked after reinsertion, so its event
            // subscription count stays at one.
            if (oldIndex >= 0)
            {
                UnhookEvents(finalOrder);

                _finalOrdersListPresenter.LoadedFinalOrders.Remove(finalOrder);
            }

            var handler = FinalOrderMoved;
            // For example, old 3 and new 0: the order is removed at 3, inserted at 0, and the
            // event reports (0, 3). When both indexes are 2, it is reinserted with no event.
            if (newIndex >= 0 && oldIndex >= 0)
            {
                _finalOrdersListPresenter.LoadedFinalOrders.Insert(newIndex, finalOrder);

                HookEvents(finalOrder);

                if (newIndex != oldIndex && handler != null)
                {
                    ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, new CollectionItemMoveEventArgs<FinalOrder>(finalOrder, newIndex, oldIndex)));
                }
            }
        }

        /// <summary>
        /// The lookup runs by id in the cached drafts. It gives -1 when drafts were never loaded or
        /// the draft is absent.
        /// </summary>
        private async Task RemoveAsync(OrderDraft orderDraft)
        {
            var oldIndex = -1;

            await CustomTaskScheduler.Schedule(() =>
            {
                oldIndex = _orderDrafts?.FindIndex(x => x.OrderInternalId == orderDraft.BlOrderDraft.OrderInternalId) ?? -1;
            });

            var handler = OrderDraftRemoved;
            if (oldIndex >= 0 && handler != null)
            {
                // The deleted draft's callbacks are detached and freed before removal, so it
                // cannot call back into this presenter afterwards.
                UnhookEvents(orderDraft);

                orderDraft.FreeUpOrderDraftCreatedAction();

                _orderDrafts.RemoveAt(oldIndex);

                ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, new CollectionItemRemoveEventArgs<OrderDraft>(orderDraft, oldIndex)));
            }
        }

        /// <summary>
        /// Same scheme as the final-order move, but it reloads the unfiltered draft collection for
        /// the new position.
        /// </summary>
        private async Task MoveAsync(OrderDraft orderDraft)
        {
            var oldIndex = -1;
            var newIndex = -1;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderDrafts != null)
                {
                    var orderDraftCol = _customer.BlCustomer.GetOrderDrafts(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    oldIndex = _orderDrafts.FindIndex(x => x.OrderInternalId == orderDraft.BlOrderDraft.OrderInternalId);

                    orderDraftCol.LoadItems();
                    var orderDraftColData = orderDraftCol.ToList();
                    newIndex = orderDraftColData.FindIndex(x => x.OrderInternalId == orderDraft.BlOrderDraft.OrderInternalId);
                }
            });

            if (oldIndex >= 0)
            {
                UnhookEvents(orderDraft);

                _orderDrafts.RemoveAt(oldIndex);
            }

            var handler = OrderDraftMoved;
            if (newIndex >= 0 && oldIndex >= 0)
            {
                // The clamp covers a reloaded index beyond the list that now has one item fewer.
                // With 3 cached drafts and a reloaded index of 5, the draft is inserted at 2.
                newIndex = Math.Min(newIndex, _orderDrafts.Count);
                _orderDrafts.Insert(newIndex, orderDraft);

                HookEvents(orderDraft);

                if (newIndex != oldIndex && handler != null)
                {
                    ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, new CollectionItemMoveEventArgs<OrderDraft>(orderDraft, newIndex, oldIndex)));
                }
            }
        }

        /// <summary>
        /// Passed to wrappers as their draft-created callback, so a draft created from another
        /// order gets hooked here.
        /// </summary>
        private void DraftCreated(OrderDraft orderDraft)
        {
            HookEvents(orderDraft);
        }

        /// <summary>
        /// Factory passed to FinalOrdersListPresenter. Because every wrapper is hooked when
        /// created, its LoadedFinalOrders must be unhooked before the presenter is replaced or
        /// disposed.
        /// </summary>
        private FinalOrder CreateFinalOrder(BusinessLayer.Documents.Orders.FinalOrder blFinalOrder)
        {
            var finalOrder = new FinalOrder(blFinalOrder, _isOutsideActivity, DraftCreated);
            HookEvents(finalOrder);

            return finalOrder;
        }

        private async Task<OrderDraft> CreateNewOrderDraft(OrderTypeSTData orderTypeSTData, Func<BusinessLayer.Documents.Orders.OrderDraft, OrderDraft> createOrderDraftFunc)
        {
            // Session context values are read before scheduling and captured by the lambda below.
            var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;
            var trip = ApplicationSessionContext.Instance.CurrentTrip;
            var user = ApplicationSessionContext.Instance.CurrentUser;
            
            OrderDraft orderDraft = null;

            await CustomTaskScheduler.Schedule(() =>
            {
	            BusinessLayer.Documents.Orders.OrderDraft orderDraftBl;
	            // Outside an activity, the order is attached to the current trip and user;
	            // otherwise it is attached to the current customer activity.
	            if (_isOutsideActivity)
	            {
		            orderDraftBl = _customer.BlCustomer.AddOrder(orderTypeSTData.SalesTeam.BlSalesTeam, orderTypeSTData.Type.BlCodelistItem, trip.BlTrip, user.BlUser);
	            }
	            else
	            {
		            orderDraftBl = _customer.BlCustomer.AddOrder(orderTypeSTData.SalesTeam.BlSalesTeam, orderTypeSTData.Type.BlCodelistItem, activity.CustomerActivityBl);
	            }
	            // The caller-supplied factory decides which callbacks the wrapper receives.
	            orderDraft = createOrderDraftFunc.Invoke(orderDraftBl);
            });

            return orderDraft;
        }

        /// <summary>
        /// Runs ValidateBeforeEdit on the business draft and copies each failure with a null fifth
        /// argument and navigation action None. The result is empty when nothing fails.
        /// </summary>
        private async Task<CollectionPresenter<OrderValidationResult<OrderEntryValidationFailure>>> GetFailedValidationBeforeEditDraftAsync(OrderDraft orderDraft)
        {
            var failedValidations = new List<OrderValidationResult<OrderEntryValidationFailure>>();

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var validation in orderDraft.BlOrderDraft.ValidateBeforeEdit().FailedValidations)
                {
                    failedValidations.Add(new OrderValidationResult<OrderEntryValidationFailure>(validation.Type, validation.Identification, validation.CustomValidationText,
                        validation.CustomValidationId, null, OrderCustomValidationNavigationActionType.None));
                }
            });

            return new CollectionPresenter<OrderValidationResult<OrderEntryValidationFailure>>(failedValidations);
        }
    }
    #endregion
}
