/*
 * Keeps three lists for one customer in step with edits: booking sheet definitions, suggested
 * orders, and a confirmed list that merges official and confirmed-suggested orders with booking
 * sheet logs. The Get*Async methods load business-layer collections through
 * CustomTaskScheduler.Schedule, using filter builders that SetFiltersAsync replaces. They wrap
 * each item and hook its saved, canceled and draft-created callbacks. Those handlers move orders
 * between the lists and raise add, remove, move and rebate events with the affected index. Static
 * entry points reach the most recently constructed presenter through a static field, so item
 * classes can notify it without holding a reference. Handlers are unhooked before each reload and
 * in Dispose, which then releases every wrapper held in the presenter's lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Configurations;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.BookingSheets.Filters;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Users;
using BlBookingSheetDefinition = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinition;
using OrderCollection = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderCollection;
using BookingSheetCustomer = Ixritec.BusinessLayer.Customers.Customer;

namespace Ixritec.ApplicationLayer.BookingSheets
{
    public partial class BookingSheetsPresenter : IDisposable
    {
        /// <summary>
        /// Customer whose definitions, orders and logs are queried here. It is set once in the
        /// constructor and passed to every wrapper Create call.
        /// </summary>
        private readonly BookingSheetCustomer _customerWithST;
        /// <summary>
        /// Filled lazily by the BookingSheetOrderCollection property. The same object is reloaded
        /// with different builders by the suggested, confirmed, membership and rebate queries.
        /// </summary>
        private OrderCollection _bookingSheetOrders;
        /// <summary>
        /// Filled lazily by the BookingSheetLogCollection property and reloaded with the log
        /// builder on each confirmed-items query.
        /// </summary>
        private Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetLogCollection _bookingSheetLogs;
        /// <summary>
        /// Drafts created through definitions after the lists were loaded. They are read only by
        /// Dispose, which releases and clears them.
        /// </summary>
        private readonly List<SuggestedBookingSheetOrder> _suggestedDrafts;
        private readonly List<OfficialBookingSheetOrder> _officialDrafts;

        /// <summary>
        /// Used only by the rebate sum, to wrap each business-layer order before asking for its
        /// unpaid confirmed rebate.
        /// </summary>
        private readonly BookingSheetOrderFactory _bookingSheetOrderFactory;
        /// <summary>
        /// Current suggested list, in the order the collection returned it. The Add and Remove
        /// helpers keep it in step and raise the suggested events with the affected index.
        /// </summary>
        private List<BookingSheetOrder> _suggestedOrders;
        /// <summary>
        /// Confirmed list of orders and logs, sorted newest CreationDate first after a load. Every
        /// insert helper relies on that descending order to find its position.
        /// </summary>
        private List<BookingSheetItem> _officialItems;
        /// <summary>
        /// Wrapped definitions from the last GetBookingSheetDefinitionsAsync call. Entries are
        /// looked up by internal id when a definition's status has to be refreshed.
        /// </summary>
        private List<BookingSheetDefinition> _definitions;
        /// <summary>
        /// Business-layer snapshot from the last SetCurrentBookingSheetDefinitionCollectionAsync
        /// call. It is null until that first runs. It is compared before and after a reload to
        /// compute a definition's move indexes.
        /// </summary>
        private List<BusinessLayer.BookingSheets.Definition.BookingSheetDefinition> _currentBookingSheetDefinitionCollection;
        /// <summary>
        /// True only when a codelist filter took effect in the last SetFiltersAsync call. Full-text
        /// search and the own-orders switch do not set it.
        /// </summary>
        private bool _isAnyFilterActive;
        /// <summary>
        /// Builders read by the next load. The definition builder starts empty. The order and log
        /// builders stay null until an Init...IfNeeded call or SetFiltersAsync fills them.
        /// </summary>
        private Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinitionCollectionFilterBuilder _bookingSheetDefinitionCollectionFilterBuilder;
        private BusinessLayer.BookingSheets.Order.BookingSheetOrderCollectionFilterBuilder _suggestedBookingSheetOrderCollectionFilterBuilder;
        private BusinessLayer.BookingSheets.Order.BookingSheetOrderCollectionFilterBuilder _finalBookingSheetOrderCollectionFilterBuilder;
        private Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetLogCollectionFilterBuilder _bookingSheetLogCollectionFilterBuilder;
        /// <summary>
        /// Most recently constructed presenter. The static entry points forward to it and do
        /// nothing while it is null.
        /// </summary>
        private static BookingSheetsPresenter _currentBookingSheetsPresenter;

        /// <summary>
        /// Only the definition filter builder is created here; the order and log builders are
        /// created on first use.
        /// </summary>
        internal BookingSheetsPresenter(Ixritec.BusinessLayer.Customers.Customer customerWithST)
        {
            _customerWithST = customerWithST;
            _suggestedOrders = new List<BookingSheetOrder>();
            _officialItems = new List<BookingSheetItem>();
            _definitions = new List<BookingSheetDefinition>();
            _suggestedDrafts = new List<SuggestedBookingSheetOrder>();
            _officialDrafts = new List<OfficialBookingSheetOrder>();
            _bookingSheetOrderFactory = new BookingSheetOrderFactory();
            _bookingSheetDefinitionCollectionFilterBuilder = new Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinitionCollectionFilterBuilder();
            // Registering here makes a newer presenter replace any earlier one as the target of
            // the static entry points.
            _currentBookingSheetsPresenter = this;
        }

        /// <summary>
        /// Fetched once, for the user current at first access, and then cached. Later reads reuse
        /// the same collection even if the session user changes.
        /// </summary>
        private OrderCollection BookingSheetOrderCollection
        {
            get
            {
                if (_bookingSheetOrders == null)
                {
                    var user = ApplicationSessionContext.Instance.CurrentUser;
                    _bookingSheetOrders = _customerWithST.GetBookingSheetOrders(user.BlUser);
                }
                return _bookingSheetOrders;
            }
        }

        /// <summary>
        /// Same lazy, cached pattern as the order collection, but for the customer's booking sheet
        /// logs.
        /// </summary>
        private Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetLogCollection BookingSheetLogCollection
        {
            get
            {
                if (_bookingSheetLogs == null)
                {
                    var user = ApplicationSessionContext.Instance.CurrentUser;
                    _bookingSheetLogs = _customerWithST.GetBookingSheetLogs(user.BlUser);
                }
                return _bookingSheetLogs;
            }
        }

        /// <summary>
        /// Raised after each insert into the confirmed list, but not after a removal, so listeners
        /// can re-read GetConfirmedRebateValueAsync.
        /// </summary>
        public event EventHandler ConfirmedRebateValueChanged;

        /// <summary>
        /// Raised after a definition stops being new, with its index in the definition snapshot
        /// before and after the reload.
        /// </summary>
        public event EventHandler<CollectionItemMoveEventArgs<BookingSheetDefinition>>
            BookingSheetDefinitionMoved;

        public event EventHandler<CollectionItemRemoveEventArgs<BookingSheetItem>> ConfirmedBookingSheetItemRemoved;

        public event EventHandler<CollectionItemAddEventArgs<BookingSheetItem>> ConfirmedBookingSheetItemAdded;

        public event EventHandler<CollectionItemAddEventArgs<BookingSheetOrder>> SuggestedBookingSheetOrderAdded;

        public event EventHandler<CollectionItemRemoveEventArgs<BookingSheetOrder>>
            SuggestedBookingSheetOrderRemoved;

        /// <summary>
        /// Recomputed on every call from the whole order collection; nothing is cached between
        /// calls.
        /// </summary>
        public async Task<decimal> GetConfirmedRebateValueAsync()
        {
            return await GetAllFinalBookingSheetOrdersConfirmedRebateAsync();
        }

        public bool IsAnyFilterActive => _isAnyFilterActive;


        /// <summary>
        /// Returns 0 without querying when no customer activity is current. Otherwise it counts the
        /// list built with new definitions included.
        /// </summary>
        public async Task<int> GetNotFilledHighPriorityBookingSheetCountAsync()
        {
            var count = 0;
            var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;
            if (activity != null)
            {
                count = (await GetNotFilledHighPriorityBookingSheetsAsync(activity.CustomerActivityBl, true)).Count;
            }
            return count;
        }


        /// <summary>
        /// Rebuilds the definition list from a fresh snapshot, wrapping each business-layer
        /// definition by its type. It hooks the draft-created event of each wrapper so drafts made
        /// later get the same save and cancel handling as loaded orders.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetDefinition>>
            GetBookingSheetDefinitionsAsync()
        {
            // Old wrappers are unhooked before _definitions is replaced, so their draft events no
            // longer reach this presenter.
            UnhookDefinitionEvents();
            var definitions = new List<BookingSheetDefinition>();
            // The snapshot is loaded with the current definition builder, so filters set by
            // SetFiltersAsync shape this list.
            await SetCurrentBookingSheetDefinitionCollectionAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var blBookingSheetDefinition in _currentBookingSheetDefinitionCollection)
                {
                    BookingSheetDefinition definition;
                    switch (blBookingSheetDefinition.Type)
                    {
                        case BusinessLayer.BookingSheets.Definition.BookingSheetType.Official:
                            var oso =
                                OfficialBookingSheetDefinition.Create(
                                    (BusinessLayer.BookingSheets.Definition.OfficialBookingSheetDefinition)
                                    blBookingSheetDefinition,
                                    _customerWithST);
                            // New official drafts are routed to HandleOfficialOrderDraftCreated,
                            // which tracks them and wires their saved and cancel callbacks.
                            oso.OfficialOrderDraftCreated += HandleOfficialOrderDraftCreated;
                            definition = oso;
                            break;
                        case BusinessLayer.BookingSheets.Definition.BookingSheetType.Suggested:
                            var sso =
                                SuggestedBookingSheetDefinition.Create(
                                    (BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition)
                                    blBookingSheetDefinition,
                                    _customerWithST);
                            // New suggested drafts are routed to HandleSuggestedOrderDraftCreated
                            // in the same way.
                            sso.SuggestedOrderDraftCreated += HandleSuggestedOrderDraftCreated;
                            definition = sso;
                            break;
                        default:
                            throw new ArgumentException(string.Format(
                                @"Unknown type ({0}) of booking sheet in collection customerWithST.BookingSheetOrders",
                                blBookingSheetDefinition.GetType()));
                    }
                    definitions.Add(definition);
                }
            });
            // Assigned after the whole snapshot is wrapped, so status lookups by internal id see
            // the complete new list.
            _definitions = definitions;
            return new CollectionPresenter<BookingSheetDefinition>(definitions);
        }

        /// <summary>
        /// Reloads the shared order collection with the suggested builder, which holds the
        /// Suggested and FinalSuggested types plus any active filters. Each order is then wrapped
        /// with its handlers.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetOrder>>
            GetSuggestedBookingSheetOrdersAsync()
        {
            // Handlers on the previous wrappers are detached before the list is replaced.
            UnhookSuggestedOrdersEvents();
            InitSuggestedBookingSheetOrderFiltersIfNeeded();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Loading and projecting run in one scheduled block because other queries reload
                // the same collection object with other builders.
                BookingSheetOrderCollection.LoadItems(_suggestedBookingSheetOrderCollectionFilterBuilder);
                _suggestedOrders =
                    BookingSheetOrderCollection.Select(CreateBookingSheetOrder).ToList();
            });
            return new CollectionPresenter<BookingSheetOrder>(_suggestedOrders);
        }

        /// <summary>
        /// Builds the confirmed list from two sources: orders passing the final builder and logs
        /// passing the log builder, merged newest CreationDate first. Example: orders at 9:00 and
        /// 7:00 and a log at 8:00 become 9:00 order, 8:00 log, 7:00 order.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetItem>>
            GetConfirmedBookingSheetItemsAsync()
        {
            // Handlers on the previous confirmed orders are detached first. The three Init calls
            // make sure neither builder is null before loading.
            UnhookOfficialItemsEvents();
            InitFinalBookingSheetOrderFiltersIfNeeded();
            InitBookingSheetLogFiltersIfNeeded();
            await CustomTaskScheduler.Schedule(() =>
            {
                BookingSheetOrderCollection.LoadItems(_finalBookingSheetOrderCollectionFilterBuilder);
                var bookingSheetOrder = BookingSheetOrderCollection.Select(CreateBookingSheetOrder).ToList();
                BookingSheetLogCollection.LoadItems(_bookingSheetLogCollectionFilterBuilder);
                var bookingSheetLog = BookingSheetLogCollection.Select(CreateBookingSheetLog).ToList();
                var bookingSheetItem = new List<Order.BookingSheetItem>();
                bookingSheetItem.AddRange(bookingSheetOrder);
                bookingSheetItem.AddRange(bookingSheetLog);
                // OrderByDescending is a stable sort, so among equal dates the orders stay ahead
                // of the logs. This ordering is the invariant GetIndexForInsertingOfficialOrder
                // depends on.
                _officialItems = bookingSheetItem.OrderByDescending(x => x.CreationDate).ToList();
            });
            return new CollectionPresenter<BookingSheetItem>(_officialItems);
        }

        /// <summary>
        /// Offers the six definition codelists as filters, each bound to its SetCodelistNFilter
        /// callback. Only filters whose HasAvailableItems is true are returned.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetFilter>> GetAvailableFiltersAsync()
        {
            var filters = new List<BookingSheetFilter>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var codelist1Label = BlBookingSheetDefinition.Codelist1Label;
                var codelist2Label = BlBookingSheetDefinition.Codelist2Label;
                var codelist3Label = BlBookingSheetDefinition.Codelist3Label;
                var codelist4Label = BlBookingSheetDefinition.Codelist4Label;
                var codelist5Label = BlBookingSheetDefinition.Codelist5Label;
                var codelist6Label = BlBookingSheetDefinition.Codelist6Label;

                var codelist1 = GetCodelist1Values();
                var codelist2 = GetCodelist2Values();
                var codelist3 = GetCodelist3Values();
                var codelist4 = GetCodelist4Values();
                var codelist5 = GetCodelist5Values();
                var codelist6 = GetCodelist6Values();

                // Labels and possible values come from static members of BlBookingSheetDefinition,
                // not from this customer's data.
                filters.Add(new BookingSheetDefinitionCodelistFilter(BookingSheetFilterType.DefinitionCodelist1, codelist1Label, codelist1, SetCodelist1Filter));
                filters.Add(new BookingSheetDefinitionCodelistFilter(BookingSheetFilterType.DefinitionCodelist2, codelist2Label, codelist2, SetCodelist2Filter));
                filters.Add(new BookingSheetDefinitionCodelistFilter(BookingSheetFilterType.DefinitionCodelist3, codelist3Label, codelist3, SetCodelist3Filter));
                filters.Add(new BookingSheetDefinitionCodelistFilter(BookingSheetFilterType.DefinitionCodelist4, codelist4Label, codelist4, SetCodelist4Filter));
                filters.Add(new BookingSheetDefinitionCodelistFilter(BookingSheetFilterType.DefinitionCodelist5, codelist5Label, codelist5, SetCodelist5Filter));
                filters.Add(new BookingSheetDefinitionCodelistFilter(BookingSheetFilterType.DefinitionCodelist6, codelist6Label, codelist6, SetCodelist6Filter));
            });
            return new CollectionPresenter<BookingSheetFilter>(filters.Where(x => x.HasAvailableItems).ToList());
        }

        /// <summary>
        /// Builds a complete new set of builders locally and assigns them to the fields only at the
        /// end, so an exception part-way keeps the previous filters. The new builders affect only
        /// later Get*Async calls; the lists already loaded are not refreshed here.
        /// </summary>
        public async Task SetFiltersAsync(bool onlyMyOrders, string fullTextSearch, CollectionPresenter<BookingSheetFilter> filters)
        {
            var isAnyFilterActive = false;
            var definitionFilterBuilder =
                new Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinitionCollectionFilterBuilder();
            // The order builders start from their type restrictions, so the filters below are
            // added on top of them rather than replacing them.
            var suggestedBookingSheetOrderCollectionFilterBuilder = InitSuggestedBookingSheetOrderFilters();
            var finalBookingSheetOrderCollectionFilterBuilder = InitFinalBookingSheetOrderFilters();
            var bookingSheetLogCollectionFilterBuilder =
                new Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetLogCollectionFilterBuilder();

            // Null, empty or whitespace-only search text counts as no search.
            if (!string.IsNullOrWhiteSpace(fullTextSearch))
            {
                definitionFilterBuilder.FilterBookingSheetDefinitionsUsingFulltext(fullTextSearch);
                suggestedBookingSheetOrderCollectionFilterBuilder.FilterBookingSheetOrdersUsingFulltext(fullTextSearch);
                finalBookingSheetOrderCollectionFilterBuilder.FilterBookingSheetOrdersUsingFulltext(fullTextSearch);
                bookingSheetLogCollectionFilterBuilder.FilterBookingSheetLogsUsingFulltext(fullTextSearch);
            }

            // The own-orders switch narrows orders and logs only; the definition builder is not
            // filtered by user.
            if (onlyMyOrders)
            {
                var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
                suggestedBookingSheetOrderCollectionFilterBuilder.FilterBookingSheetOrdersCreatedByUser(user);
                finalBookingSheetOrderCollectionFilterBuilder.FilterBookingSheetOrdersCreatedByUser(user);
                bookingSheetLogCollectionFilterBuilder.FilterBookingSheetLogsCreatedByUser(user);
            }

            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    // Each filter writes its constraint into the definition builder, and any one
                    // returning true marks the filter set as active.
                    if (await filter.SetFilter(definitionFilterBuilder))
                    {
                        isAnyFilterActive = true;
                    }
                }

                // Codelist filters constrain definitions only. When one is active, the matching
                // definitions are loaded once and orders and logs are then limited to them.
                // Without an active codelist filter, orders and logs are not narrowed by
                // definition.
                if (isAnyFilterActive)
                {
                    Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinition[] definitions = null;
                    var definitionsCollecction =
                        _customerWithST.GetBookingSheetDefinitions(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    // The highlight setting is read first because LoadItems takes it as an
                    // argument.
                    var areHighlightNewBookingSheets = await new BookingSheetConfiguration(definitionsCollecction).GetAreHighlightNewBookingSheetsAsync();
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        definitionsCollecction.LoadItems(definitionFilterBuilder, areHighlightNewBookingSheets);
                        definitions = definitionsCollecction.ToArray();
                    });
                    suggestedBookingSheetOrderCollectionFilterBuilder.FilterBookingSheetOrdersWithDefinition(definitions);
                    finalBookingSheetOrderCollectionFilterBuilder.FilterBookingSheetOrdersWithDefinition(definitions);
                    bookingSheetLogCollectionFilterBuilder.FilterBookingSheetLogsWithDefinition(definitions);
                }
            }

            // All five fields are replaced together here, after every awaited step has finished.
            _isAnyFilterActive = isAnyFilterActive;
            _bookingSheetDefinitionCollectionFilterBuilder = definitionFilterBuilder;
            _suggestedBookingSheetOrderCollectionFilterBuilder = suggestedBookingSheetOrderCollectionFilterBuilder;
            _finalBookingSheetOrderCollectionFilterBuilder = finalBookingSheetOrderCollectionFilterBuilder;
            _bookingSheetLogCollectionFilterBuilder = bookingSheetLogCollectionFilterBuilder;
        }

        /// <summary>
        /// Returns 0 when highlighting of new sheets is off. Otherwise it loads only the new
        /// definitions with a fresh builder, ignoring the user's filters, and counts them.
        /// </summary>
        public async Task<int> GetNewBookingSheetsCountAsync()
        {
            var count = 0;
            var definitionsCollecction = _customerWithST.GetBookingSheetDefinitions(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            var areHighlightNewBookingSheets = await new BookingSheetConfiguration(definitionsCollecction).GetAreHighlightNewBookingSheetsAsync();
            if (areHighlightNewBookingSheets)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var filter =
                        new Ixritec.BusinessLayer.BookingSheets.Definition.
                            BookingSheetDefinitionCollectionFilterBuilder();
                    filter.FilterOnlyNewBookingSheetDefinitions();
                    // The count is taken from the value LoadItems returns.
                    count = definitionsCollecction.LoadItems(filter, true).Count();
                });
            }
            return count;
        }

        /// <summary>
        /// Handlers are detached first. Each wrapper in the five lists then gets InternalDispose,
        /// and each list is cleared.
        /// </summary>
        public void Dispose()
        {
            UnhookDefinitionEvents();
            UnhookSuggestedOrdersEvents();
            UnhookOfficialItemsEvents();
            DisposeSuggestedOrders();
            DisposeOfficialOrders();
            DisposeDefinitions();
            DisposeSuggestedDrafts();
            DisposeOfficialDrafts();
        }

        protected virtual void OnConfirmedBookingSheetItemAdded(BookingSheetItem item, int index)
        {
            // Copying the delegate to a local before the null check keeps a handler that is
            // removed between the check and the call from causing a NullReferenceException. The
            // other On methods follow the same pattern.
            EventHandler<CollectionItemAddEventArgs<BookingSheetItem>> handler = ConfirmedBookingSheetItemAdded;
            if (handler != null) handler(this, new CollectionItemAddEventArgs<BookingSheetItem>(item, index));
        }

        protected virtual void OnConfirmedRebateValueChanged()
        {
            EventHandler handler = ConfirmedRebateValueChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void OnBookingSheetDefinitionMoved(BookingSheetDefinition definition, int newIndex, int oldIndex)
        {
            EventHandler<CollectionItemMoveEventArgs<BookingSheetDefinition>> handler = BookingSheetDefinitionMoved;
            if (handler != null)
                handler(this, new CollectionItemMoveEventArgs<BookingSheetDefinition>(definition, newIndex, oldIndex));
        }

        protected virtual void OnSuggestedBookingSheetOrderAdded(BookingSheetOrder order, int index)
        {
            EventHandler<CollectionItemAddEventArgs<BookingSheetOrder>> handler = SuggestedBookingSheetOrderAdded;
            if (handler != null) handler(this, new CollectionItemAddEventArgs<BookingSheetOrder>(order, index));
        }

        protected virtual void OnSuggestedBookingSheetOrderRemoved(BookingSheetOrder order, int index)
        {
            EventHandler<CollectionItemRemoveEventArgs<BookingSheetOrder>> handler = SuggestedBookingSheetOrderRemoved;
            if (handler != null) handler(this, new CollectionItemRemoveEventArgs<BookingSheetOrder>(order, index));
        }

        protected virtual void OnConfirmedBookingSheetItemRemoved(BookingSheetItem item, int index)
        {
            EventHandler<CollectionItemRemoveEventArgs<BookingSheetItem>> handler = ConfirmedBookingSheetItemRemoved;
            if (handler != null) handler(this, new CollectionItemRemoveEventArgs<BookingSheetItem>(item, index));
        }

        /// <summary>
        /// Keeps the definition list in step after a definition stops being new. It raises a status
        /// change on the wrapper, compares the definition's index in the old snapshot with its
        /// index after a reload, and raises BookingSheetDefinitionMoved. An id missing from a
        /// snapshot gives -1, because FirstOrDefault yields null and IndexOf finds no null entry.
        /// </summary>
        protected async Task CallingHandlersAfterSetAsNotNewAsync(BusinessLayer.BookingSheets.Definition.BookingSheetDefinition blBookingSheetDefinition)
        {
            // The old list reference is kept because the reload below assigns a new list to the
            // field.
            var oldCollection = _currentBookingSheetDefinitionCollection;
            var bookingSheetDefinition = _definitions.FirstOrDefault(x => x.BookingSheetDefinitionInternalId == blBookingSheetDefinition.BookingSheetDefinitionInternalId);
            if (bookingSheetDefinition != null)
            {
                bookingSheetDefinition.OnBookingSheetDefinitionStatusChanged();
                var oldIndex = oldCollection.IndexOf(oldCollection.FirstOrDefault(x => x.BookingSheetDefinitionInternalId == blBookingSheetDefinition.BookingSheetDefinitionInternalId));
                // The reload runs after IsNew was cleared and with the current definition builder,
                // so the new index reflects the changed flag.
                await SetCurrentBookingSheetDefinitionCollectionAsync();
                var newIndex = _currentBookingSheetDefinitionCollection.IndexOf(_currentBookingSheetDefinitionCollection.FirstOrDefault(x => x.BookingSheetDefinitionInternalId == blBookingSheetDefinition.BookingSheetDefinitionInternalId));
                OnBookingSheetDefinitionMoved(bookingSheetDefinition, newIndex, oldIndex);
            }
        }

        /// <summary>
        /// Clears IsNew on a business-layer definition only while it is new and a customer activity
        /// is current, then lets the current presenter report the move. When either condition
        /// fails, nothing happens.
        /// </summary>
        internal static async Task SetAsNotNewAsync(BusinessLayer.BookingSheets.Definition.BookingSheetDefinition blBookingSheetDefinition)
        {
            if (blBookingSheetDefinition.IsNew && ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                await CustomTaskScheduler.Schedule(() => blBookingSheetDefinition.IsNew = false);
                if (_currentBookingSheetsPresenter != null)
                {
                    await _currentBookingSheetsPresenter.CallingHandlersAfterSetAsNotNewAsync(blBookingSheetDefinition);
                }
            }
        }

        /// <summary>
        /// Removes the last log for the current activity through the order's definition. It then
        /// drops that log from the confirmed list and refreshes the definition's status.
        /// </summary>
        internal static async Task RemoveLastBookingSheetLogOnCurrentActivityAsync(BookingSheetOrder bookingSheetOrder)
        {
            var bookingSheetLog = await bookingSheetOrder.BookingSheetDefinition.RemoveLastBookingSheetLogOnCurrentActivityAsync();
            if (_currentBookingSheetsPresenter != null)
                _currentBookingSheetsPresenter.CallingHandlersAfterRemoveBookingSheetLog(bookingSheetLog, bookingSheetOrder.BookingSheetDefinition);
        }

        /// <summary>
        /// Drops the given log from the current presenter's confirmed list and raises a status
        /// change on its definition.
        /// </summary>
        public static void RemoveBookingSheetLogFromConfirmedItems(Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetLog bookingSheetLog)
        {
            if (_currentBookingSheetsPresenter != null)
                _currentBookingSheetsPresenter.CallingHandlersAfterRemoveBookingSheetLog
                    (bookingSheetLog, bookingSheetLog.BookingSheetDefinition);
        }

        /// <summary>
        /// Inserts a newly recorded log into the confirmed list at the position given by its
        /// CreationDate.
        /// </summary>
        internal static void SetNoSaleReason(Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetLog bookingSheetLog)
        {
            if (_currentBookingSheetsPresenter != null)
                _currentBookingSheetsPresenter.AddBookingSheetLog(bookingSheetLog);
        }

        /// <summary>
        /// Removing and then re-adding repositions the log by its CreationDate. Listeners get a
        /// removed event with the old index, then an added event with the new one.
        /// </summary>
        public static void BookingSheetLogReasonChanged(Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetLog bookingSheetLog)
        {
            if (_currentBookingSheetsPresenter != null)
            {
                _currentBookingSheetsPresenter.RemoveBookingSheetLog(bookingSheetLog);
                _currentBookingSheetsPresenter.AddBookingSheetLog(bookingSheetLog);
            }
        }

        /// <summary>
        /// Only raises a status change on the matching definition; neither order list is changed.
        /// </summary>
        public static void UpdateBookingSheetDefinitionStatus(EditableBookingSheetOrder editableBookingSheetOrder)
        {
            if (_currentBookingSheetsPresenter != null)
                _currentBookingSheetsPresenter.CallingHandlersAfterCancelBookingSheetOrder(editableBookingSheetOrder);
        }

        /// <summary>
        /// Collects definitions not answered on the given activity in two passes. The first takes
        /// deployed, enabled ones. The second runs only when withNew is true and highlighting is
        /// on, and takes enabled new ones. Keying by internal id merges the passes. Example: ids 3
        /// and 5, then 5 and 7, give three wrappers.
        /// </summary>
        internal async Task<List<BookingSheetDefinition>> GetNotFilledHighPriorityBookingSheetsAsync
            (Ixritec.BusinessLayer.Activities.CustomerActivity customerActivity, bool withNew)
        {
            var definitions = new Dictionary<int, BookingSheetDefinition>();
            var definitionsCollecction = _customerWithST.GetBookingSheetDefinitions
                (ApplicationSessionContext.Instance.CurrentUser.BlUser);
            var areHighlightNewBookingSheets = await 
                new BookingSheetConfiguration(definitionsCollecction).GetAreHighlightNewBookingSheetsAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                var filter =
                    new Ixritec.BusinessLayer.BookingSheets.Definition.
                        BookingSheetDefinitionCollectionFilterBuilder();
                // These filters are fixed; the user's active filter builders are not applied here.
                filter.FilterDeployedBookingSheetDefinitions();
                filter.FilterOnlyEnabledBookingSheetDefinitions();
                filter.FilterBookingSheetDefinitionsNotAnsweredOnActivity(customerActivity);
                definitionsCollecction.LoadItems(filter, areHighlightNewBookingSheets);

                foreach (var blBookingSheetDefinition in
                     definitionsCollecction)
                {
                    // Dictionary.Add throws ArgumentException if one load yields the same internal
                    // id twice.
                    definitions.Add(blBookingSheetDefinition.BookingSheetDefinitionInternalId,
                        CreateBookingSheetDefinition(blBookingSheetDefinition));
                }

                if (withNew && areHighlightNewBookingSheets)
                {
                    var filterNew =
                        new Ixritec.BusinessLayer.BookingSheets.Definition.
                            BookingSheetDefinitionCollectionFilterBuilder();
                    filterNew.FilterOnlyNewBookingSheetDefinitions();
                    filterNew.FilterOnlyEnabledBookingSheetDefinitions();
                    filterNew.FilterBookingSheetDefinitionsNotAnsweredOnActivity
                        (customerActivity);
                    // The same collection is reloaded with the second builder, so the first pass
                    // must already be copied into the dictionary before this call.
                    definitionsCollecction.LoadItems(filterNew, areHighlightNewBookingSheets);

                    foreach (var blBookingSheetDefinition in
                        definitionsCollecction)
                    {
                        // Ids already taken in the first pass are skipped, so the first wrapper
                        // made for an id is kept.
                        if (!definitions.ContainsKey(blBookingSheetDefinition
                            .BookingSheetDefinitionInternalId))
                        {
                            definitions.Add(blBookingSheetDefinition
                               .BookingSheetDefinitionInternalId, CreateBookingSheetDefinition(blBookingSheetDefinition));
                        }
                    }
                }

            });

            // Wrappers made here are not hooked to any handler and are not added to _definitions.
            return definitions.Values.ToList();
        }

        /// <summary>
        /// Shared by the static log entry points. It removes the log from the confirmed list, then
        /// refreshes the status of its definition if that definition is in the current list.
        /// </summary>
        private void CallingHandlersAfterRemoveBookingSheetLog(BookingSheetLog bookingSheetLog, BookingSheetDefinition bookingSheetDefinition)
        {
            RemoveBookingSheetLog(bookingSheetLog);
            var definition = _definitions.FirstOrDefault(x => x.BookingSheetDefinitionInternalId == bookingSheetDefinition.BookingSheetDefinitionInternalId);
            if (definition != null)
                definition.OnBookingSheetDefinitionStatusChanged();
        }


        /// <summary>
        /// A definition missing from the current list is skipped silently.
        /// </summary>
        private void CallingHandlersAfterCancelBookingSheetOrder(EditableBookingSheetOrder editableBookingSheetOrder)
        {
            var definition = _definitions.FirstOrDefault(x => x.BookingSheetDefinitionInternalId == editableBookingSheetOrder.BookingSheetDefinition.BookingSheetDefinitionInternalId);
            if (definition != null)
                definition.OnBookingSheetDefinitionStatusChanged();
        }

        /// <summary>
        /// Each disposal helper releases every wrapper in its list through InternalDispose, then
        /// clears the list so a second Dispose finds nothing left to release.
        /// </summary>
        private void DisposeSuggestedOrders()
        {
            foreach (var suggestedOrder in _suggestedOrders)
                suggestedOrder.InternalDispose();

            _suggestedOrders.Clear();
        }

        private void DisposeOfficialOrders()
        {
            foreach (var officialItem in _officialItems)
                officialItem.InternalDispose();

            _officialItems.Clear();
        }

        private void DisposeDefinitions()
        {
            foreach (var definition in _definitions)
                definition.InternalDispose();

            _definitions.Clear();
        }

        private void DisposeSuggestedDrafts()
        {
            foreach (var suggestedDraft in _suggestedDrafts)
                suggestedDraft.InternalDispose();

            _suggestedDrafts.Clear();
        }

        private void DisposeOfficialDrafts()
        {
            foreach (var officialDraft in _officialDrafts)
                officialDraft.InternalDispose();

            _officialDrafts.Clear();
        }

        /// <summary>
        /// Wraps a business-layer order by its type and wires its callbacks. The saved callback is
        /// a single delegate assigned with =, while cancel handlers use +=. The two final types get
        /// no callbacks, and an unknown type throws NotImplementedException.
        /// </summary>
        private BookingSheetOrder CreateBookingSheetOrder(BusinessLayer.BookingSheets.Order.BookingSheetOrder bookingSheetOrder)
        {
            BookingSheetOrder result;
            switch (bookingSheetOrder.Type)
            {
                case BusinessLayer.BookingSheets.Definition.BookingSheetType.Suggested:
                    var so = SuggestedBookingSheetOrder.Create((Ixritec.BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder)bookingSheetOrder, _customerWithST);
                    so.BookingSheetOrderCanceled += HandleSuggestedBookingSheetOrderOnCanceled;
                    // Assigning replaces any earlier saved callback; the unhook methods detach it
                    // by setting it to null.
                    so.BookingSheetOrderSaved = SuggestedBookingSheetOrderSaved;
                    result = so;
                    break;

                case BusinessLayer.BookingSheets.Definition.BookingSheetType.FinalSuggested:
                    var fso = FinalSuggestedBookingSheetOrder.Create((Ixritec.BusinessLayer.BookingSheets.Order.FinalSuggestedBookingSheetOrder)bookingSheetOrder, _customerWithST);
                    fso.BookingSheetOrderCanceled += HandleSuggestedBookingSheetOrderOnCanceled;
                    fso.BookingSheetOrderSaved = FinalSuggestedBookingSheetOrderSaved;
                    result = fso;
                    break;

                case BusinessLayer.BookingSheets.Definition.BookingSheetType.ConfirmedSuggested:
                    var cso = ConfirmedSuggestedBookingSheetOrder.Create((Ixritec.BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrder)bookingSheetOrder, _customerWithST);
                    cso.BookingSheetOrderSaved = ConfirmedSuggestedBookingSheetOrderSaved;
                    cso.BookingSheetOrderCanceled += HandleConfirmedSuggestedBookingSheetOrderCanceled;
                    result = cso;
                    break;

                case BusinessLayer.BookingSheets.Definition.BookingSheetType.FinalConfirmedSuggested:
                    result = FinalConfirmedSuggestedBookingSheetOrder.Create((Ixritec.BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder)bookingSheetOrder, _customerWithST);
                    break;

                case BusinessLayer.BookingSheets.Definition.BookingSheetType.Official:
                    var oo = OfficialBookingSheetOrder.Create((Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrder)bookingSheetOrder, _customerWithST);
                    oo.BookingSheetOrderSaved = OfficialBookingSheetOrderSaved;
                    oo.BookingSheetOrderCanceled += HandleOfficialBookingSheetOrderCanceled;
                    result = oo;
                    break;

                case BusinessLayer.BookingSheets.Definition.BookingSheetType.FinalOfficial:
                    result = FinalOfficialBookingSheetOrder.Create((Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder)bookingSheetOrder, _customerWithST);
                    break;

                default:
                    throw new NotImplementedException();
            }
            return result;
        }

        /// <summary>
        /// Loads the order collection without a builder, wraps each order through the factory and
        /// sums GetUnpaidConfirmedRebate. Example: unpaid rebates of 10.5 and 4.5 give 15.0; an
        /// empty collection gives 0.
        /// </summary>
        private async Task<decimal> GetAllFinalBookingSheetOrdersConfirmedRebateAsync()
        {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
            decimal sum = 0;
#pragma warning restore IDE0059 // Unnecessary assignment of a value
            await CustomTaskScheduler.Schedule(() =>
            {
                var bookingSheetOrders = BookingSheetOrderCollection;
                bookingSheetOrders.LoadItems();
                sum = bookingSheetOrders.Sum(x => _bookingSheetOrderFactory.CreateBookingSheetOrder(x, _customerWithST).GetUnpaidConfirmedRebate());
            });
            return sum;
        }

        /// <summary>
        /// Wraps a business-layer log for the confirmed list; logs get no event handlers.
        /// </summary>
        private BookingSheetLog CreateBookingSheetLog
           (Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetLog bookingSheetLog)
        {
            return BookingSheetLog.Create(bookingSheetLog,
                 _customerWithST);
        }

        /// <summary>
        /// Tracks a draft created through a suggested definition and hooks the same saved and
        /// cancel handlers that loaded suggested orders get. A null draft is ignored.
        /// </summary>
        private void HandleSuggestedOrderDraftCreated(object sender, SuggestedBookingSheetOrder order)
        {
            if (order != null)
            {
                _suggestedDrafts.Add(order);
                order.BookingSheetOrderSaved = SuggestedBookingSheetOrderSaved;
                order.BookingSheetOrderCanceled += HandleSuggestedBookingSheetOrderOnCanceled;
            }
        }

        /// <summary>
        /// Same tracking and wiring for official drafts, which share the handlers of loaded
        /// official orders.
        /// </summary>
        private void HandleOfficialOrderDraftCreated(object sender, OfficialBookingSheetOrder draft)
        {
            if (draft != null)
            {
                _officialDrafts.Add(draft);
                draft.BookingSheetOrderSaved = OfficialBookingSheetOrderSaved;
                draft.BookingSheetOrderCanceled += HandleOfficialBookingSheetOrderCanceled;
            }
        }

        /// <summary>
        /// Only Official and Suggested definitions carry draft events, so any other type is
        /// skipped.
        /// </summary>
        private void UnhookDefinitionEvents()
        {
            foreach (var definition in _definitions)
            {
                switch (definition.Type)
                {
                    case BookingSheetType.Official:
                        ((OfficialBookingSheetDefinition)definition).OfficialOrderDraftCreated -= HandleOfficialOrderDraftCreated;
                        break;
                    case BookingSheetType.Suggested:
                        ((SuggestedBookingSheetDefinition)definition).SuggestedOrderDraftCreated -= HandleSuggestedOrderDraftCreated;
                        break;
                }
            }
        }

        /// <summary>
        /// Detaches what CreateBookingSheetOrder attached to Suggested and FinalSuggested orders;
        /// no other type in this list is handled.
        /// </summary>
        private void UnhookSuggestedOrdersEvents()
        {
            foreach (var order in _suggestedOrders)
            {
                switch (order.Type)
                {
                    case BookingSheetOrderType.Suggested:
                        var so = (SuggestedBookingSheetOrder)order;
                        so.BookingSheetOrderCanceled -= HandleSuggestedBookingSheetOrderOnCanceled;
                        so.BookingSheetOrderSaved = null;
                        break;
                    case BookingSheetOrderType.FinalSuggested:
                        var fso = (FinalSuggestedBookingSheetOrder)order;
                        fso.BookingSheetOrderCanceled -= HandleSuggestedBookingSheetOrderOnCanceled;
                        fso.BookingSheetOrderSaved = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Logs are skipped. Only ConfirmedSuggested and Official orders are handled here.
        /// </summary>
        private void UnhookOfficialItemsEvents()
        {
            foreach (var item in _officialItems)
            {
                if (item.BookingSheetItemType == BookingSheetItemType.BookingSheetOrder)
                {
                    var bso = (BookingSheetOrder)item;
                    switch (bso.Type)
                    {
                        case BookingSheetOrderType.ConfirmedSuggested:
                            var cso = (ConfirmedSuggestedBookingSheetOrder)bso;
                            cso.BookingSheetOrderCanceled -= HandleConfirmedSuggestedBookingSheetOrderCanceled;
                            cso.BookingSheetOrderSaved = null;
                            break;
                        case BookingSheetOrderType.Official:
                            var fo = (OfficialBookingSheetOrder)bso;
                            fo.BookingSheetOrderCanceled -= HandleOfficialBookingSheetOrderCanceled;
                            fo.BookingSheetOrderSaved = null;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// When a confirmed-suggested order is saved as a new instance, this swaps the old instance
        /// for the new one in the confirmed list. It does so only if the new order still passes the
        /// final builder; otherwise the list keeps the old instance.
        /// </summary>
        private async Task ConfirmedSuggestedBookingSheetOrderSaved(ConfirmedSuggestedBookingSheetOrder sender, BookingSheetOrder bookingSheetOrder)
        {
            var cso = (ConfirmedSuggestedBookingSheetOrder)bookingSheetOrder;
            if (await IsConfirmedSuggestedBookingSheetOrderInCollection(cso))
            {
                RemoveConfirmedSuggestedOrder(sender);
                AddConfirmedSuggestedOrder(cso);
            }
        }

        /// <summary>
        /// A saved final suggested order whose result became ConfirmedSuggested moves from the
        /// suggested list to the confirmed list with confirmed handlers. Any other result type is
        /// ignored.
        /// </summary>
        private async Task FinalSuggestedBookingSheetOrderSaved(FinalSuggestedBookingSheetOrder finalSuggestedBookingSheetOrder, BookingSheetOrder bso)
        {
            if (bso.Type == BookingSheetOrderType.ConfirmedSuggested)
            {
                var cso = (ConfirmedSuggestedBookingSheetOrder)bso;
                if (await IsConfirmedSuggestedBookingSheetOrderInCollection(cso))
                {
                    // Detached before removal, so the old instance no longer routes saves or
                    // cancels to this presenter.
                    finalSuggestedBookingSheetOrder.BookingSheetOrderSaved = null;
                    finalSuggestedBookingSheetOrder.BookingSheetOrderCanceled -= HandleSuggestedBookingSheetOrderOnCanceled;
                    RemoveFinalSuggestedOrder(finalSuggestedBookingSheetOrder);
                    cso.BookingSheetOrderCanceled += HandleConfirmedSuggestedBookingSheetOrderCanceled;
                    cso.BookingSheetOrderSaved = ConfirmedSuggestedBookingSheetOrderSaved;
                    AddConfirmedSuggestedOrder(cso);
                }
            }
        }

        /// <summary>
        /// Inserts the order from a cancel event into the confirmed list. A null CreationDate is
        /// treated as the current time, so it usually lands first. Example: items at 10:00 and
        /// 9:00, now 11:00, give index 0.
        /// </summary>
        private void AddFinalConfirmedSuggestedOrderToOfficialCollection(BookingSheetOrder order)
        {
            var index = GetIndexForInsertingOfficialOrder(order.CreationDate ?? CurrentDateTime.Instance.Get());
            _officialItems.Insert(index, order);
            OnConfirmedBookingSheetItemAdded(order, index);
            OnConfirmedRebateValueChanged();
        }

        private void AddConfirmedSuggestedOrder(ConfirmedSuggestedBookingSheetOrder confirmedSuggestedBookingSheetOrder)
        {
            // A null FinalizedDate becomes DateTime.MinValue. Every item with a later CreationDate
            // then precedes it, so the order goes to the end.
            var index = GetIndexForInsertingOfficialOrder(confirmedSuggestedBookingSheetOrder.FinalizedDate ?? new DateTime());
            _officialItems.Insert(index, confirmedSuggestedBookingSheetOrder);
            OnConfirmedBookingSheetItemAdded(confirmedSuggestedBookingSheetOrder, index);
            OnConfirmedRebateValueChanged();
        }

        /// <summary>
        /// Used for the canceled order from an official cancel; a null CreationDate is treated as
        /// the current time.
        /// </summary>
        private void AddFinalOfficialOrder(BookingSheetOrder finalOfficialOrder)
        {
            var index = GetIndexForInsertingOfficialOrder(finalOfficialOrder.CreationDate ?? CurrentDateTime.Instance.Get());
            _officialItems.Insert(index, finalOfficialOrder);
            OnConfirmedBookingSheetItemAdded(finalOfficialOrder, index);
            OnConfirmedRebateValueChanged();
        }

        /// <summary>
        /// Entry for logs from SetNoSaleReason and BookingSheetLogReasonChanged. It inserts by
        /// CreationDate, or by the current time when that is null.
        /// </summary>
        public void AddBookingSheetLog(Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetLog bookingSheetLog)
        {
            var index = GetIndexForInsertingOfficialOrder(bookingSheetLog.CreationDate ?? CurrentDateTime.Instance.Get());
            _officialItems.Insert(index, bookingSheetLog);
            OnConfirmedBookingSheetItemAdded(bookingSheetLog, index);
            OnConfirmedRebateValueChanged();
        }

        private void AddSuggestedOrder(SuggestedBookingSheetOrder suggestedBookingSheetOrder)
        {
            // The position compares SuggestedDate with the CreationDate of listed orders. A null
            // SuggestedDate becomes DateTime.MinValue and goes to the end.
            var index = GetIndexForInsertingSuggestedOrder(suggestedBookingSheetOrder.SuggestedDate ?? new DateTime());
            _suggestedOrders.Insert(index, suggestedBookingSheetOrder);
            OnSuggestedBookingSheetOrderAdded(suggestedBookingSheetOrder, index);
        }

        /// <summary>
        /// Null is ignored. The removed event carries the index read before removal.
        /// </summary>
        private void RemoveFinalSuggestedOrder(FinalSuggestedBookingSheetOrder order)
        {
            if (order != null)
            {
                var index = _suggestedOrders.IndexOf(order);
                _suggestedOrders.Remove(order);
                OnSuggestedBookingSheetOrderRemoved(order, index);
            }
        }

        /// <summary>
        /// Same replacement as for confirmed-suggested orders, checked against the final builder.
        /// When the new instance is filtered out, nothing changes.
        /// </summary>
        private async Task OfficialBookingSheetOrderSaved(OfficialBookingSheetOrder sender, BookingSheetOrder bso)
        {
            var fbso = (OfficialBookingSheetOrder)bso;
            if (await IsOffcialBookingSheetOrderInCollection(fbso))
            {
                RemoveOfficialOrder(sender);
                AddOfficialOrder(fbso);
            }
        }

        /// <summary>
        /// A null FinalizedDate becomes DateTime.MinValue, placing the order at the end of the
        /// confirmed list.
        /// </summary>
        private void AddOfficialOrder(OfficialBookingSheetOrder officialBookingSheetOrder)
        {
            var index = GetIndexForInsertingOfficialOrder(officialBookingSheetOrder.FinalizedDate ?? new DateTime());
            _officialItems.Insert(index, officialBookingSheetOrder);
            OnConfirmedBookingSheetItemAdded(officialBookingSheetOrder, index);
            OnConfirmedRebateValueChanged();
        }

        /// <summary>
        /// Handles a save of a suggested order or draft. A result that is still Suggested replaces
        /// it by date. A result that became ConfirmedSuggested moves it to the confirmed list with
        /// new handlers. Any other result type is ignored.
        /// </summary>
        private async Task SuggestedBookingSheetOrderSaved(SuggestedBookingSheetOrder bookingSheetOrder, Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetOrder bso)
        {
            switch (bso.Type)
            {
                case BookingSheetOrderType.Suggested:
                    var so = (SuggestedBookingSheetOrder)bso;
                    if (await IsSuggestedBookingSheetOrderInCollection(so))
                    {
                        // The sender is removed and the saved instance is inserted, so it takes the
                        // position that matches its date.
                        RemoveSuggestedOrder(bookingSheetOrder);
                        AddSuggestedOrder(so);
                    }
                    break;
                case BookingSheetOrderType.ConfirmedSuggested:
                    var cso = (ConfirmedSuggestedBookingSheetOrder)bso;
                    if (await IsConfirmedSuggestedBookingSheetOrderInCollection(cso))
                    {
                        // Handlers come off the old instance before it leaves the list. The new
                        // instance gets the confirmed handlers before insertion, so its own later
                        // save or cancel is handled.
                        bookingSheetOrder.BookingSheetOrderCanceled -= HandleSuggestedBookingSheetOrderOnCanceled;
                        bookingSheetOrder.BookingSheetOrderSaved = null;
                        RemoveSuggestedOrder(bookingSheetOrder);
                        cso.BookingSheetOrderCanceled += HandleConfirmedSuggestedBookingSheetOrderCanceled;
                        cso.BookingSheetOrderSaved = ConfirmedSuggestedBookingSheetOrderSaved;
                        AddConfirmedSuggestedOrder(cso);
                    }
                    break;
            }
        }

        /// <summary>
        /// The index is read before Remove so listeners get the position the order had. An order
        /// not in the list gives an index of -1.
        /// </summary>
        private void RemoveSuggestedOrder(BookingSheetOrder order)
        {
            if (order != null)
            {
                var index = _suggestedOrders.IndexOf(order);
                _suggestedOrders.Remove(order);
                OnSuggestedBookingSheetOrderRemoved(order, index);
            }
        }

        /// <summary>
        /// Confirmed-list counterpart of RemoveSuggestedOrder, raising
        /// ConfirmedBookingSheetItemRemoved.
        /// </summary>
        private void RemoveConfirmedSuggestedOrder(BookingSheetOrder order)
        {
            if (order != null)
            {
                var index = _officialItems.IndexOf(order);
                _officialItems.Remove(order);
                OnConfirmedBookingSheetItemRemoved(order, index);
            }
        }

        private void RemoveOfficialOrder(OfficialBookingSheetOrder order)
        {
            if (order != null)
            {
                var index = _officialItems.IndexOf(order);
                _officialItems.Remove(order);
                OnConfirmedBookingSheetItemRemoved(order, index);
            }
        }

        /// <summary>
        /// Removes a log by reference from the confirmed list, raising the removed event with its
        /// prior index.
        /// </summary>
        private void RemoveBookingSheetLog(BookingSheetLog bookingSheetLog)
        {
            if (bookingSheetLog != null)
            {
                var index = _officialItems.IndexOf(bookingSheetLog);
                _officialItems.Remove(bookingSheetLog);
                OnConfirmedBookingSheetItemRemoved(bookingSheetLog, index);
            }
        }

        /// <summary>
        /// Counts the leading items with a later CreationDate, which is the insert position in a
        /// list sorted newest first. Example: for 10:00, 9:00, 8:00, a new 8:30 gives 2. A new 9:00
        /// gives 1, so it goes ahead of the existing 9:00 item.
        /// </summary>
        private int GetIndexForInsertingOfficialOrder(DateTime finalizedDate)
        {
            return _officialItems.TakeWhile(x => x.CreationDate > finalizedDate).Count();
        }

        /// <summary>
        /// Same counting rule, applied to the suggested list in its loaded order.
        /// </summary>
        private int GetIndexForInsertingSuggestedOrder(DateTime finalizedDate)
        {
            return _suggestedOrders.TakeWhile(x => x.CreationDate > finalizedDate).Count();
        }

        /// <summary>
        /// Cancel of a suggested or final suggested order. It detaches from the source order,
        /// removes it from the suggested list and inserts the event's canceled order into the
        /// confirmed list. Any source type other than Suggested is cast as FinalSuggested.
        /// </summary>
        private void HandleSuggestedBookingSheetOrderOnCanceled(object sender, BookingSheetOrderCanceledEventHandler e)
        {
            if (e.SourceBookingSheetOrder.Type == BookingSheetOrderType.Suggested)
            {
                ((SuggestedBookingSheetOrder)e.SourceBookingSheetOrder).BookingSheetOrderCanceled -= HandleSuggestedBookingSheetOrderOnCanceled;
            }
            else
            {
                ((FinalSuggestedBookingSheetOrder)e.SourceBookingSheetOrder).BookingSheetOrderCanceled -= HandleSuggestedBookingSheetOrderOnCanceled;
            }
            RemoveSuggestedOrder(e.SourceBookingSheetOrder);
            AddFinalConfirmedSuggestedOrderToOfficialCollection(e.CanceledOrder);
        }

        /// <summary>
        /// Replaces a canceled confirmed-suggested order in the confirmed list with the event's
        /// canceled order. Listeners get a removed event, then an added event and a rebate change.
        /// </summary>
        private void HandleConfirmedSuggestedBookingSheetOrderCanceled(object sender, BookingSheetOrderCanceledEventHandler e)
        {
            ((ConfirmedSuggestedBookingSheetOrder)e.SourceBookingSheetOrder).BookingSheetOrderCanceled -= HandleConfirmedSuggestedBookingSheetOrderCanceled;
            RemoveConfirmedSuggestedOrder(e.SourceBookingSheetOrder);
            AddFinalConfirmedSuggestedOrderToOfficialCollection(e.CanceledOrder);
        }

        /// <summary>
        /// Official counterpart: the source order leaves the confirmed list, and the canceled order
        /// is inserted by its CreationDate.
        /// </summary>
        private void HandleOfficialBookingSheetOrderCanceled(object sender, BookingSheetOrderCanceledEventHandler e)
        {
            ((OfficialBookingSheetOrder)e.SourceBookingSheetOrder).BookingSheetOrderCanceled -= HandleOfficialBookingSheetOrderCanceled;
            RemoveOfficialOrder((OfficialBookingSheetOrder)e.SourceBookingSheetOrder);
            AddFinalOfficialOrder(e.CanceledOrder);
        }

        /// <summary>
        /// The builder is created only when missing, so builders set by SetFiltersAsync are not
        /// overwritten.
        /// </summary>
        private void InitSuggestedBookingSheetOrderFiltersIfNeeded()
        {
            if (_suggestedBookingSheetOrderCollectionFilterBuilder == null)
            {
                _suggestedBookingSheetOrderCollectionFilterBuilder = InitSuggestedBookingSheetOrderFilters();
            }
        }

        /// <summary>
        /// Same create-once rule for the final order builder.
        /// </summary>
        private void InitFinalBookingSheetOrderFiltersIfNeeded()
        {
            if (_finalBookingSheetOrderCollectionFilterBuilder == null)
            {
                _finalBookingSheetOrderCollectionFilterBuilder = InitFinalBookingSheetOrderFilters();
            }
        }

        /// <summary>
        /// Same create-once rule for the log builder, which starts with no constraints.
        /// </summary>
        private void InitBookingSheetLogFiltersIfNeeded()
        {
            if (_bookingSheetLogCollectionFilterBuilder == null)
            {
                _bookingSheetLogCollectionFilterBuilder = new BusinessLayer.BookingSheets.Definition.BookingSheetLogCollectionFilterBuilder();
            }
        }

        /// <summary>
        /// Returns a fresh builder limited to Suggested and FinalSuggested orders; SetFiltersAsync
        /// adds its constraints on top of it.
        /// </summary>
        private Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderCollectionFilterBuilder
           InitSuggestedBookingSheetOrderFilters()
        {
            var suggestedBookingSheetOrderCollectionFilterBuilder = new BusinessLayer.BookingSheets.Order.BookingSheetOrderCollectionFilterBuilder();
            var types = new BusinessLayer.BookingSheets.Definition.BookingSheetType[]
            {BusinessLayer.BookingSheets.Definition.BookingSheetType.Suggested, BusinessLayer.BookingSheets.Definition.BookingSheetType.FinalSuggested};
            suggestedBookingSheetOrderCollectionFilterBuilder.FilterBookingSheetOrdersWithTypes(types);
            return suggestedBookingSheetOrderCollectionFilterBuilder;
        }

        /// <summary>
        /// Counterpart of the suggested builder for the confirmed list: official and confirmed
        /// suggested orders, open or final.
        /// </summary>
        private Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderCollectionFilterBuilder
           InitFinalBookingSheetOrderFilters()
        {
            var finalBookingSheetOrderCollectionFilterBuilder = new BusinessLayer.BookingSheets.Order.BookingSheetOrderCollectionFilterBuilder();
            var types = new BusinessLayer.BookingSheets.Definition.BookingSheetType[]
            {BusinessLayer.BookingSheets.Definition.BookingSheetType.Official, BusinessLayer.BookingSheets.Definition.BookingSheetType.FinalOfficial,
             BusinessLayer.BookingSheets.Definition.BookingSheetType.ConfirmedSuggested, BusinessLayer.BookingSheets.Definition.BookingSheetType.FinalConfirmedSuggested};
            finalBookingSheetOrderCollectionFilterBuilder.FilterBookingSheetOrdersWithTypes(types);
            return finalBookingSheetOrderCollectionFilterBuilder;
        }

        /// <summary>
        /// Membership tests make sure the builder exists, then look the order up by internal id
        /// under the current final filters.
        /// </summary>
        private async Task<bool> IsConfirmedSuggestedBookingSheetOrderInCollection(ConfirmedSuggestedBookingSheetOrder confirmedSuggestedBookingSheetOrder)
        {
            InitFinalBookingSheetOrderFiltersIfNeeded();
            return await IsOrderInCollection(confirmedSuggestedBookingSheetOrder.BlBookingSheetOrder.BookingSheetOrderInternalId, _finalBookingSheetOrderCollectionFilterBuilder);
        }

        /// <summary>
        /// Checked against the suggested builder, so an order filtered out of the suggested list
        /// counts as absent.
        /// </summary>
        private async Task<bool> IsSuggestedBookingSheetOrderInCollection(SuggestedBookingSheetOrder suggestedBookingSheetOrder)
        {
            InitSuggestedBookingSheetOrderFiltersIfNeeded();
            return await IsOrderInCollection(suggestedBookingSheetOrder.BlBookingSheetOrder.BookingSheetOrderInternalId, _suggestedBookingSheetOrderCollectionFilterBuilder);
        }

        private async Task<bool> IsOffcialBookingSheetOrderInCollection(OfficialBookingSheetOrder officialBookingSheetOrder)
        {
            InitFinalBookingSheetOrderFiltersIfNeeded();
            return await IsOrderInCollection(officialBookingSheetOrder.BlBookingSheetOrder.BookingSheetOrderInternalId, _finalBookingSheetOrderCollectionFilterBuilder);
        }

        /// <summary>
        /// A null id counts as not in the collection. The load runs inside the check, so the answer
        /// follows the current filters, and the shared collection is left holding this builder's
        /// result.
        /// </summary>
        private async Task<bool> IsOrderInCollection(int? bookingSheetOrderInternalId, BusinessLayer.BookingSheets.Order.BookingSheetOrderCollectionFilterBuilder bookingSheetOrderCollectionFilterBuilder)
        {
            var isInCollection = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                BookingSheetOrderCollection.LoadItems(bookingSheetOrderCollectionFilterBuilder);
                isInCollection = bookingSheetOrderInternalId != null && BookingSheetOrderCollection.GetBookingSheetOrder((int)bookingSheetOrderInternalId) != null;
            });
            return isInCollection;
        }

        /// <summary>
        /// Adds the codelist 1 constraint only when a value is selected; a null value leaves the
        /// builder unchanged. The returned task is already completed because the work is
        /// synchronous.
        /// </summary>
        private Task SetCodelist1Filter(
            Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinitionCollectionFilterBuilder filter, CodelistItem value)
        {
            if (value != null)
            {
                filter.FilterBookingSheetDefinitionsWhereCodelist1ValueIs(value.BlCodelistItem);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Same as SetCodelist1Filter, for codelist 2.
        /// </summary>
        private Task SetCodelist2Filter(
            Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinitionCollectionFilterBuilder filter, CodelistItem value)
        {
            if (value != null)
            {
                filter.FilterBookingSheetDefinitionsWhereCodelist2ValueIs(value.BlCodelistItem);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Same as SetCodelist1Filter, for codelist 3.
        /// </summary>
        private Task SetCodelist3Filter(
            Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinitionCollectionFilterBuilder filter, CodelistItem value)
        {
            if (value != null)
            {
                filter.FilterBookingSheetDefinitionsWhereCodelist3ValueIs(value.BlCodelistItem);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Same as SetCodelist1Filter, for codelist 4.
        /// </summary>
        private Task SetCodelist4Filter(
            Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinitionCollectionFilterBuilder filter, CodelistItem value)
        {
            if (value != null)
            {
                filter.FilterBookingSheetDefinitionsWhereCodelist4ValueIs(value.BlCodelistItem);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Same as SetCodelist1Filter, for codelist 5.
        /// </summary>
        private Task SetCodelist5Filter(
            Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinitionCollectionFilterBuilder filter, CodelistItem value)
        {
            if (value != null)
            {
                filter.FilterBookingSheetDefinitionsWhereCodelist5ValueIs(value.BlCodelistItem);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Same as SetCodelist1Filter, for codelist 6.
        /// </summary>
        private Task SetCodelist6Filter(
            Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinitionCollectionFilterBuilder filter, CodelistItem value)
        {
            if (value != null)
            {
                filter.FilterBookingSheetDefinitionsWhereCodelist6ValueIs(value.BlCodelistItem);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Loads every possible value of codelist 1 and wraps each one. ToList makes the
        /// enumeration happen now, inside the scheduled block of GetAvailableFiltersAsync.
        /// </summary>
        private IEnumerable<CodelistItem> GetCodelist1Values()
        {
            var collection = BlBookingSheetDefinition.Codelist1PossibleValues;
            collection.LoadItems();
            return collection.Select(x => new CodelistItem(x)).ToList();
        }

        /// <summary>
        /// Same loading and wrapping for codelist 2.
        /// </summary>
        private IEnumerable<CodelistItem> GetCodelist2Values()
        {
            var collection = BlBookingSheetDefinition.Codelist2PossibleValues;
            collection.LoadItems();
            return collection.Select(x => new CodelistItem(x)).ToList();
        }

        /// <summary>
        /// Same loading and wrapping for codelist 3.
        /// </summary>
        private IEnumerable<CodelistItem> GetCodelist3Values()
        {
            var collection = BlBookingSheetDefinition.Codelist3PossibleValues;
            collection.LoadItems();
            return collection.Select(x => new CodelistItem(x)).ToList();
        }

        /// <summary>
        /// Same loading and wrapping for codelist 4.
        /// </summary>
        private IEnumerable<CodelistItem> GetCodelist4Values()
        {
            var collection = BlBookingSheetDefinition.Codelist4PossibleValues;
            collection.LoadItems();
            return collection.Select(x => new CodelistItem(x)).ToList();
        }

        /// <summary>
        /// Same loading and wrapping for codelist 5.
        /// </summary>
        private IEnumerable<CodelistItem> GetCodelist5Values()
        {
            var collection = BlBookingSheetDefinition.Codelist5PossibleValues;
            collection.LoadItems();
            return collection.Select(x => new CodelistItem(x)).ToList();
        }

        /// <summary>
        /// Same loading and wrapping for codelist 6.
        /// </summary>
        private IEnumerable<CodelistItem> GetCodelist6Values()
        {
            var collection = BlBookingSheetDefinition.Codelist6PossibleValues;
            collection.LoadItems();
            return collection.Select(x => new CodelistItem(x)).ToList();
        }

        /// <summary>
        /// Refreshes the business-layer snapshot with the current definition builder and highlight
        /// setting. GetBookingSheetDefinitionsAsync wraps this snapshot, and the move-index
        /// calculation compares against it.
        /// </summary>
        private async Task SetCurrentBookingSheetDefinitionCollectionAsync()
        {
            var collection = _customerWithST.GetBookingSheetDefinitions(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            var areHighlightNewBookingSheets = await new BookingSheetConfiguration(collection).GetAreHighlightNewBookingSheetsAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                collection.LoadItems(_bookingSheetDefinitionCollectionFilterBuilder, areHighlightNewBookingSheets);
                _currentBookingSheetDefinitionCollection = collection.ToList();
            });
        }

        /// <summary>
        /// Creates a wrapper by type without hooking draft events, for lists that need no draft
        /// handling. Types other than Official and Suggested throw NotImplementedException.
        /// </summary>
        private BookingSheetDefinition CreateBookingSheetDefinition(BusinessLayer.BookingSheets.Definition.BookingSheetDefinition bookingSheetDefinitionBl)
        {
            BookingSheetDefinition result;
            switch (bookingSheetDefinitionBl.Type)
            {
                case BusinessLayer.BookingSheets.Definition.BookingSheetType.Official:
                    result = OfficialBookingSheetDefinition.Create
                        ((BusinessLayer.BookingSheets.Definition.OfficialBookingSheetDefinition)
                        bookingSheetDefinitionBl, _customerWithST);
                    break;

                case BusinessLayer.BookingSheets.Definition.BookingSheetType.Suggested:
                    result = SuggestedBookingSheetDefinition.Create
                        ((BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition)
                        bookingSheetDefinitionBl, _customerWithST);
                    break;

                default:
                    throw new NotImplementedException();
            }

            return result;
        }
    }
}
