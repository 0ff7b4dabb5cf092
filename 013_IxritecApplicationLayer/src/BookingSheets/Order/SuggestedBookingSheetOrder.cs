/*
 * Wraps a business-layer suggested booking sheet order for the UI, on top of
 * EditableBookingSheetOrder. Work that touches business objects runs through CustomTaskScheduler,
 * and events reach listeners either posted to the UI context or invoked directly. Product groups
 * load into three lists (all groups, confirmed-filled and suggested-filled). Every loaded group is
 * hooked so that its quantity, rebate and validation changes flow back here, and the previous list
 * is unhooked before a reload. Validation is computed on the first read of the status or the
 * failures and again whenever a group asks; each refresh then pushes the budget failures down to
 * every loaded group. A save may swap the wrapped business order or return a new presenter, and an
 * order can be cancelled only once.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Customer = Ixritec.BusinessLayer.Customers.Customer;

#endregion

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Presenter for a booking sheet order that holds the quantities a sales rep suggested. Saving
    /// hands back the order the business layer returns, which may already be a confirmed one.
    /// </summary>
    public class SuggestedBookingSheetOrder : EditableBookingSheetOrder
    {
        #region Constructors

        /// <summary>
        /// The constructor is private so that instances come from Create, which also fills the base
        /// properties and the suggesting user.
        /// </summary>
        private SuggestedBookingSheetOrder(BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder order, Customer customer)
            : base(order, customer)
        {
            // This is kept apart from the base class's copy so that the suggested-order members
            // stay reachable; SaveAsync updates both.
            _suggestedBookingSheetOrder = order;
            _customer = customer;
        }

        #endregion

        #region Public events

        /// <summary>
        /// This event is raised on the calling thread, not posted, and only when a recalculated
        /// status differs from the stored one.
        /// </summary>
        public event EventHandler ValidationStatusChanged;
        /// <summary>
        /// This event is posted to the UI context only when the summary of failures changes.
        /// </summary>
        public event EventHandler FailedValidationCollectionChanged;
        /// <summary>
        /// This event is posted to the UI context on each group rebate change, and InternalDispose
        /// drops its subscribers.
        /// </summary>
        public event EventHandler ConfirmedRebateChanged;

        #endregion

        #region Internal events

        /// <summary>
        /// The event arguments carry both this order and the final order that the cancel produced.
        /// </summary>
        internal event EventHandler<BookingSheetOrderCanceledEventHandler> BookingSheetOrderCanceled;

        #endregion

        #region Public properties

        public override BookingSheetOrderType Type
        {
            // The type is fixed at Suggested; a save that yields another type returns a different
            // presenter rather than changing this one.
            get { return BookingSheetOrderType.Suggested; }
        }

        /// <summary>
        /// For this type, the creation date is the suggestion date.
        /// </summary>
        public override DateTime? CreationDate
        {
            get { return _suggestedBookingSheetOrder.SuggestedDate; }
        }

        /// <summary>
        /// The creator is null when the business order has no suggesting user. Create sets it, and
        /// so does each save that keeps the order suggested.
        /// </summary>
        public override User Creator
        {
            get { return _suggestedBy; }
        }

        public DateTime? SuggestedDate
        {
            get { return _suggestedBookingSheetOrder.SuggestedDate; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? SuggestedRebate
        {
            get { return _suggestedBookingSheetOrder.SuggestedRebate; }
        }

        public decimal? SuggestedValue
        {
            get { return _suggestedBookingSheetOrder.SuggestedValue; }
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// SaveAsync replaces the business-layer instance, so callers read it again rather than
        /// cache it.
        /// </summary>
        internal BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder BlBookingSheetOrder
        {
            get { return _suggestedBookingSheetOrder; }
        }

        /// <summary>
        /// The base class reaches the recipients through this property, so they follow the current
        /// business order after a save replaces it.
        /// </summary>
        protected override BookingSheetOrderRecipientCollection BookingSheetOrderRecipientCollection
        {
            get { return _suggestedBookingSheetOrder.BookingSheetOrderRecipients; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The business layer returns the order to keep using: a suggested order while it stays
        /// suggested, another type once the save confirms it.
        /// </summary>
        public async Task<BookingSheetOrder> SaveAsync()
        {
            // This is assigned inside the scheduled work and read only after that work has been
            // awaited.
            BookingSheetOrder result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var savedBookingSheetOrder = _suggestedBookingSheetOrder.Save();
                // When the saved order is still suggested, this presenter keeps serving and
                // refreshes its wrapped order and its creator in place.
                if (savedBookingSheetOrder is BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder savedSuggestedBookingSheetOrder)
                {
                    _suggestedBookingSheetOrder = savedSuggestedBookingSheetOrder;
                    _bookingSheetOrder = savedSuggestedBookingSheetOrder;
                    _suggestedBy = savedSuggestedBookingSheetOrder.SuggestedBy != null ? new User(savedSuggestedBookingSheetOrder.SuggestedBy) : null;
                    result = this;
                }
                else
                {
                    // Any other saved type gets a new presenter from the factory, and this
                    // instance keeps its pre-save business order.
                    result = new BookingSheetOrderFactory().CreateBookingSheetOrder(savedBookingSheetOrder, _customer);
                }
            });

            // Subscribers are awaited first, and then the base after-save step runs.
            await OnBookingSheetOrderSaved(result);
            await ExecuteAfterSaveAsync();

            return result;
        }

        /// <summary>
        /// Cancelling produces a separate final order, handed to subscribers and returned.
        /// </summary>
        public async Task<FinalConfirmedSuggestedBookingSheetOrder> CancelAsync()
        {
            // Only one cancel is allowed. The flag is set only after the business cancel returns,
            // so a cancel that throws can be tried again.
            if (_wasCanceled)
            {
                throw new InvalidOperationException("Can not cancel allready canceled SuggestedBookingSheetOrder");
            }

            FinalConfirmedSuggestedBookingSheetOrder result = null;
            // This is read on the calling thread before the scheduled work; if no customer
            // activity is current, the call throws before anything is cancelled.
            var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The business cancel and the creation of the final presenter run together in the
                // scheduler.
                result = FinalConfirmedSuggestedBookingSheetOrder.Create(_suggestedBookingSheetOrder.Cancel(activity), _customer);
            });

            // The flag is set before the event, so handlers and CanAddProductToBasket already see
            // the order as cancelled.
            _wasCanceled = true;
            // The event is invoked directly on the thread that continues after the scheduled work.
            BookingSheetOrderCanceled?.Invoke(this, new BookingSheetOrderCanceledEventHandler(this, result));
            ExecuteAfterCancel();

            return result;
        }

        public override Task<bool> CanPrintAsync()
        {
            // Suggested orders never print, so the answer is fixed and already completed.
            return Task.FromResult(false);
        }

        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            // The first call computes the validation, and later calls return the stored status.
            await InitValidationsIfNeededAsync();

            // After the init the status has a value, because each refresh sets it.
            return _validationStatus.Value;
        }

        public async Task<CollectionPresenter<BookingSheetOrderValidationResult>> GetFailedValidationsAsync()
        {
            await InitValidationsIfNeededAsync();

            return _failedValidations;
        }

        /// <summary>
        /// As in ConfirmedSuggestedBookingSheetOrder, the previous list is unhooked before it is
        /// replaced; the Confirmed and Suggested reads load only the groups filled with that
        /// quantity, and their products with it.
        /// </summary>
        public async Task<CollectionPresenter<SuggestedBookingSheetOrderProductGroup>> GetAvailableProductGroupsAsync()
        {
            UnhookEvents(_availableProductGroups);
            // No filter loads every group, and None tells each group that nothing was filtered.
            _availableProductGroups = await GetProductGroupsAsync(null, SuggestedBookingSheetOrderProductGroupFilterType.None);

            // Each call wraps the same list in a new presenter, and that list is the one the hooks
            // and the validation refresh work on.
            return new CollectionPresenter<SuggestedBookingSheetOrderProductGroup>(_availableProductGroups);
        }

        public async Task<CollectionPresenter<SuggestedBookingSheetOrderProductGroup>> GetConfirmedProductGroupsAsync()
        {
            UnhookEvents(_confirmedProductGroups);
            // Only this list is unhooked here; the other two lists stay hooked.
            _confirmedProductGroups = await GetProductGroupsAsync(BusinessLayer.BookingSheets.Order.FilteredBookingSheetOrderProductsOnly.Confirmed,
                SuggestedBookingSheetOrderProductGroupFilterType.Confirmed);

            return new CollectionPresenter<SuggestedBookingSheetOrderProductGroup>(_confirmedProductGroups);
        }

        public async Task<CollectionPresenter<SuggestedBookingSheetOrderProductGroup>> GetSuggestedProductGroupsAsync()
        {
            UnhookEvents(_suggestedProductGroups);
            _suggestedProductGroups = await GetProductGroupsAsync(BusinessLayer.BookingSheets.Order.FilteredBookingSheetOrderProductsOnly.Suggested,
                SuggestedBookingSheetOrderProductGroupFilterType.Suggested);

            return new CollectionPresenter<SuggestedBookingSheetOrderProductGroup>(_suggestedProductGroups);
        }

        /// <summary>
        /// Must run inside the scheduler because it reads business-layer members directly.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static SuggestedBookingSheetOrder Create(BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder suggestedBookingSheetOrder,
            Customer customer)
        {
            var result = new SuggestedBookingSheetOrder(suggestedBookingSheetOrder, customer);
            // This fills the base state from the business order, which is why the method needs the
            // scheduler.
            result.InitBaseProperties();
            // The creator is set after InitBaseProperties, so Creator is null until this line
            // runs.
            result._suggestedBy = suggestedBookingSheetOrder.SuggestedBy != null ? new User(suggestedBookingSheetOrder.SuggestedBy) : null;

            return result;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// A suggested order is not paid, so it has no unpaid confirmed rebate.
        /// </summary>
        internal override decimal GetUnpaidConfirmedRebate()
        {
            return 0;
        }

        internal override void InternalDispose()
        {
            // UnhookEvents skips lists that were never loaded.
            UnhookEvents(_availableProductGroups);
            UnhookEvents(_confirmedProductGroups);
            UnhookEvents(_suggestedProductGroups);

            // Only the ConfirmedRebateChanged subscribers are dropped here; the other public
            // events keep theirs.
            ConfirmedRebateChanged = null;
        }

        #endregion

        #region Protected methods

        protected override Task PrefillBookingSheetsConfirmedQtyAsync()
        {
            // This type never prefills, so any base path that calls this throws.
            throw new InvalidOperationException("Confirmed Qty can be prefilled only for final suggested bookingsheets");
        }

        protected virtual async Task OnBookingSheetOrderSaved(BookingSheetOrder e)
        {
            // BookingSheetOrderSaved is a single awaited delegate, and when it is unset the save
            // sends no notification.
            if (BookingSheetOrderSaved != null)
            {
                await BookingSheetOrderSaved(this, e);
            }
        }

        protected virtual void OnConfirmedRebateChanged()
        {
            // The handler is copied to a local so that the posted call uses the handlers present
            // at posting time.
            var handler = ConfirmedRebateChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnFailedValidationCollectionChanged()
        {
            var handler = FailedValidationCollectionChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnValidationStatusChanged()
        {
            var handler = ValidationStatusChanged;
            // This event is invoked on the current thread, unlike the other two events, which are
            // posted to the UI context.
            handler?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Loads the order's groups (filled with the given quantity only, when given) and hooks
        /// each; every load uses a fresh id generator.
        /// </summary>
        private async Task<List<SuggestedBookingSheetOrderProductGroup>> GetProductGroupsAsync(
            BusinessLayer.BookingSheets.Order.FilteredBookingSheetOrderProductsOnly? filledOnly, SuggestedBookingSheetOrderProductGroupFilterType filterType)
        {
            // Each load has its own generator, so no generator state carries over between loads or
            // between lists.
            var groupsIdGenerator = new GroupsIdGenerator();
            var groups = new List<SuggestedBookingSheetOrderProductGroup>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var productGroupOrdersBl = _suggestedBookingSheetOrder.ProductGroups;

                // With a filter, LoadItems keeps only the groups filled with the confirmed or the
                // suggested quantity; without one, it loads them all.
                if (filledOnly.HasValue)
                {
                    var filter = new BusinessLayer.BookingSheets.Order.BookingSheetOrderProductGroupCollectionFilterBuilder();
                    filter.FilterFilledBookingSheetProductGroupsOnly(filledOnly.Value);
                    productGroupOrdersBl.LoadItems(filter);
                }
                else
                {
                    productGroupOrdersBl.LoadItems();
                }

                // CanAddProductToBasket is passed as a method, so each group asks it later and
                // sees a cancel or a rebate set after loading.
                foreach (var group in productGroupOrdersBl.Select(bookingSheetOrderProductGroup =>
                    SuggestedBookingSheetOrderProductGroup.Create(bookingSheetOrderProductGroup, BookingSheetDefinition,
                        groupsIdGenerator.GenerateFromGuid(bookingSheetOrderProductGroup.GroupsId), filterType, CanAddProductToBasket)))
                {
                    // Each group is hooked before it is added, so every group in the returned list
                    // is already wired.
                    HookEvents(group);
                    groups.Add(group);
                }
            });

            return groups;
        }

        /// <summary>
        /// The group hands RefreshValidationResultTask on to each product it loads, so a product's
        /// validation reads refresh the whole order.
        /// </summary>
        private void HookEvents(SuggestedBookingSheetOrderProductGroup group)
        {
            group.ConfirmedRebateChanged += HandleGroupConfirmedRebateChanged;
            group.ConfirmedQtyChanged += HandleGroupOnConfirmedQtyChanged;

            group.RefreshValidationNeeded += HandleGroupRefreshValidationNeeded;
            // This is an assignment, not a subscription: each group holds one refresh delegate,
            // which UnhookEvents clears.
            group.RefreshValidationResultTask = RefreshValidationResultAsync;
        }

        private void UnhookEvents(List<SuggestedBookingSheetOrderProductGroup> groups)
        {
            if (groups != null)
            {
                foreach (var productGroup in groups)
                {
                    productGroup.RefreshValidationNeeded -= HandleGroupRefreshValidationNeeded;
                    productGroup.ConfirmedRebateChanged -= HandleGroupConfirmedRebateChanged;
                    productGroup.ConfirmedQtyChanged -= HandleGroupOnConfirmedQtyChanged;
                    // The delegate is cleared so an unhooked group no longer reaches this order's
                    // validation.
                    productGroup.RefreshValidationResultTask = null;
                    // This also lets the group release its own product hooks.
                    productGroup.UnHookEvents();
                }
            }
        }

        private void HandleGroupOnConfirmedQtyChanged(object sender, EventArgs e)
        {
            // Quantity changes go to the base class's confirmed-value notification.
            OnConfirmedValueChanged();
        }

        private void HandleGroupConfirmedRebateChanged(object sender, EventArgs e)
        {
            OnConfirmedRebateChanged();
        }

        /// <summary>
        /// Because the handler is async void, the group raising the event does not wait for the
        /// refresh to finish.
        /// </summary>
        private async void HandleGroupRefreshValidationNeeded(object sender, EventArgs e)
        {
            await RefreshValidationResultAsync();
        }

        /// <summary>
        /// The failed collection is set before the status derived from it; the groups are
        /// refreshed last so they see the new budget failures.
        /// </summary>
        private async Task RefreshValidationResultAsync()
        {
            BusinessLayer.BookingSheets.Order.BookingSheetOrderValidation validation = null;

            // Validation runs in the scheduler, and its result is used after the await.
            await CustomTaskScheduler.Schedule(() => { validation = _suggestedBookingSheetOrder.Validate(); });

            SetFailedValidationCollection(validation);
            SetValidationStatus();

            // Budget failures are cast to the budget result type so the groups receive their
            // overspent details.
            var failedBudgetValidations = _failedValidations.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget)
                .Select(x => (BookingSheetOrderValidationBudgetResult) x).ToList();

            // Lists not yet loaded are null and skipped, and the groups refresh one after another,
            // each awaited.
            foreach (var groups in new[] { _availableProductGroups, _suggestedProductGroups, _confirmedProductGroups }.Where(x => x != null))
            {
                foreach (var group in groups)
                {
                    await group.RefreshValidationResultAsync(failedBudgetValidations);
                }
            }
        }

        /// <summary>
        /// The first status is stored silently; after that the event fires only on a change.
        /// </summary>
        private void SetValidationStatus()
        {
            ValidationStatus newValidationStatus;

            // No failures give IsValid, two warnings give FailedOnlyWarningValidations, and one
            // error among warnings gives OneOrMoreErrorValidationsFailed.
            if (!_failedValidations.Any())
            {
                newValidationStatus = ValidationStatus.IsValid;
            }
            else if (_failedValidations.All(x => x.Type != ValidationResultType.Error))
            {
                newValidationStatus = ValidationStatus.FailedOnlyWarningValidations;
            }
            else
            {
                newValidationStatus = ValidationStatus.OneOrMoreErrorValidationsFailed;
            }

            if (_validationStatus != null && newValidationStatus != _validationStatus)
            {
                _validationStatus = newValidationStatus;
                OnValidationStatusChanged();
            }
            else
            {
                _validationStatus = newValidationStatus;
            }
        }

        /// <summary>
        /// The collection is always replaced; the event is raised only when the summaries that
        /// ConfirmedSuggestedBookingSheetOrder compares differ. The first load raises none.
        /// </summary>
        private void SetFailedValidationCollection(BusinessLayer.BookingSheets.Order.BookingSheetOrderValidation validation)
        {
            var oldCollection = _failedValidations;
            // The business validation is wrapped, and its failed results are taken as a new
            // collection on every call.
            var newCollection = new BookingSheetOrderValidation(validation).GetFailedValidations();
            _failedValidations = newCollection;

            // Example: a budget failure going from 50 to 80 overspent changes the sum and raises
            // the event, but swapping one error for a different error with another identification
            // keeps every count equal and raises nothing.
            if (oldCollection != null &&
                (newCollection.Count != oldCollection.Count ||
                 newCollection.Count(x => x.Type == ValidationResultType.Warning) != oldCollection.Count(x => x.Type == ValidationResultType.Warning) ||
                 newCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.ContactAndSignatureRequired) !=
                 oldCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.ContactAndSignatureRequired) ||
                 newCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget) !=
                 oldCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget) ||
                 newCollection.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget).Sum(x => ((BookingSheetOrderValidationBudgetResult) x).OverspentAmount) !=
                 oldCollection.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget).Sum(x => ((BookingSheetOrderValidationBudgetResult) x).OverspentAmount)))
            {
                OnFailedValidationCollectionChanged();
            }
        }

        private async Task InitValidationsIfNeededAsync()
        {
            // A missing value in either field triggers a full refresh, which sets both.
            if (_failedValidations == null || _validationStatus == null)
            {
                await RefreshValidationResultAsync();
            }
        }

        private bool CanAddProductToBasket()
        {
            // Products can be added only while the order is not cancelled and the base class's
            // ConfirmedRebate is null.
            return _wasCanceled == false && ConfirmedRebate == null;
        }

        #endregion

        #region Fields

        /// <summary>
        /// This field is not readonly because SaveAsync swaps it when the business layer returns a
        /// new suggested order.
        /// </summary>
        private BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder _suggestedBookingSheetOrder;
        private readonly Customer _customer;
        private User _suggestedBy;
        /// <summary>
        /// CancelAsync sets this flag once, and nothing here resets it.
        /// </summary>
        private bool _wasCanceled;

        private List<SuggestedBookingSheetOrderProductGroup> _availableProductGroups;
        private List<SuggestedBookingSheetOrderProductGroup> _confirmedProductGroups;
        private List<SuggestedBookingSheetOrderProductGroup> _suggestedProductGroups;

        /// <summary>
        /// This stays null until the first validation, and InitValidationsIfNeededAsync uses that
        /// to decide whether to refresh.
        /// </summary>
        private CollectionPresenter<BookingSheetOrderValidationResult> _failedValidations;
        /// <summary>
        /// The field is nullable so that the first status can be stored without raising
        /// ValidationStatusChanged.
        /// </summary>
        private ValidationStatus? _validationStatus;

        #endregion

        /// <summary>
        /// Awaited by OnBookingSheetOrderSaved; a single delegate, called only when set.
        /// </summary>
        internal Func<SuggestedBookingSheetOrder, BookingSheetOrder, Task> BookingSheetOrderSaved;
    }
}
