/*
 * Loads a customer's payments into three cached lists (rejected, waiting for approval and
 * historical) and keeps them current as payments are cancelled or saved. It also answers, for
 * derived classes, whether the customer has orders, compensations or booking-sheet orders with
 * unpaid items. Each loader runs on CustomTaskScheduler, reloads the customer's shared
 * HistoricalPaymentCollection with its own filter, and copies the matching items into its own
 * list. Cancel handlers on cached items remove them and raise removal events. The save handler of
 * the single current editable payment inserts new payments by creation date and raises add events.
 * Dispose unhooks these handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Payments;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Payments
{
    public abstract class PaymentsPresenter : IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Customer whose business collections every loader and unpaid-item check reads.
        /// </summary>
        private readonly Customer _customer;
        private readonly PaymentMode _paymentMode;

        /// <summary>
        /// Each list is null until its first load. After that, the same instance is handed out
        /// wrapped in presenters and updated in place by the cancel and save handlers.
        /// </summary>
        private List<RejectedPayment> _rejectedPayments;
        private List<WaitingForApprovalPayment> _waitingForApprovalPayments;
        private List<HistoricalPayment> _historicalPayments;
        /// <summary>
        /// The one editable payment whose save handler is hooked; it is replaced by
        /// CreateEditablePaymentAsync and released by DisposePayment.
        /// </summary>
        private EditablePayment _editablePayment;
        /// <summary>
        /// Filter of the last historical load. IsPaymentOrderInCollection reuses it to decide
        /// whether a newly saved payment belongs in the current historical view.
        /// </summary>
        private HistoricalPaymentCollectionFilterBuilder _historicalPaymentCollectionFilterBuilder;
        /// <summary>
        /// Search text of the last historical load, compared with the next request to decide
        /// whether to reload.
        /// </summary>
        private string _lastSearchPatern = string.Empty;

        #endregion Private Variables

        #region Constructors

        internal PaymentsPresenter(Customer customer, PaymentMode paymentMode)
        {
            _customer = customer;
            _paymentMode = paymentMode;
        }

        #endregion Constructors

        #region Private Properties

        /// <summary>
        /// The loaders and IsPaymentOrderInCollection all reload this one collection, each with a
        /// different filter. For that reason, every caller reads the items it needs inside the same
        /// scheduled action that loaded them.
        /// </summary>
        private HistoricalPaymentCollection HistoricalPaymentCollection => _customer.BlCustomer.HistoricalPayments;

        #endregion Private Properties

        #region Public Events

        /// <summary>
        /// Removal events carry the item and the index it had before removal; add events carry the
        /// index it was inserted at.
        /// </summary>
        public event EventHandler<CollectionItemRemoveEventArgs<RejectedPayment>> RejectedPaymentRemoved;

        public event EventHandler<CollectionItemAddEventArgs<WaitingForApprovalPayment>> WaitingForApprovalPaymentAdded;

        public event EventHandler<CollectionItemRemoveEventArgs<WaitingForApprovalPayment>> WaitingForApprovalPaymentRemoved;

        public event EventHandler<CollectionItemAddEventArgs<HistoricalPayment>> HistoricalPaymentAdded;

        #endregion Public Events

        #region Public Properties

        public PaymentMode PaymentMode => _paymentMode;

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Loads only once. The first call fills the list with rejected payments and hooks each
        /// one's cancel event. Later calls wrap the same cached list in a new presenter without
        /// touching the business layer.
        /// </summary>
        public async Task<CollectionPresenter<RejectedPayment>> GetRejectedPaymentsAsync()
        {
            if (_rejectedPayments == null)
            {
                UnhookRejectedPaymentsEvents();
                _rejectedPayments = new List<RejectedPayment>();
                var filterBuilder = new HistoricalPaymentCollectionFilterBuilder();
                filterBuilder.FilterPaymentsWithApprovalStatuses(new[] { BusinessLayer.Payments.ApprovalPaymentStatus.Rejected });

                await CustomTaskScheduler.Schedule(() =>
                {
                    HistoricalPaymentCollection.LoadItems(filterBuilder);
                    foreach (var historicalPayment in HistoricalPaymentCollection)
                    {
                        // Cancelled rejected payments are left out here; the historical list keeps
                        // every cancelled payment.
                        if (!historicalPayment.CanceledDate.HasValue)
                        {
                            var rejectedPayment = RejectedPayment.Create(historicalPayment, _customer);
                            rejectedPayment.PaymentCanceled += HandleRejectedPaymentCanceled;
                            _rejectedPayments.Add(rejectedPayment);
                        }
                    }
                });
            }

            return new CollectionPresenter<RejectedPayment>(_rejectedPayments);
        }

        /// <summary>
        /// Same load-once pattern, for payments with approval status WaitingForApproval,
        /// NotDetermined or Approved.
        /// </summary>
        public async Task<CollectionPresenter<WaitingForApprovalPayment>> GetWaitingForApprovalPaymentsAsync()
        {
            if (_waitingForApprovalPayments == null)
            {
                UnhookWaitingForApprovalPaymentsEvents();
                _waitingForApprovalPayments = new List<WaitingForApprovalPayment>();

                var filterBuilder = new HistoricalPaymentCollectionFilterBuilder();
                filterBuilder.FilterPaymentsWithApprovalStatuses(new[]
                {
                    BusinessLayer.Payments.ApprovalPaymentStatus.WaitingForApproval,
                    BusinessLayer.Payments.ApprovalPaymentStatus.NotDetermined,
                    BusinessLayer.Payments.ApprovalPaymentStatus.Approved
                });

                await CustomTaskScheduler.Schedule(() =>
                {
                    HistoricalPaymentCollection.LoadItems(filterBuilder);
                    foreach (var historicalPayment in HistoricalPaymentCollection)
                    {
                        // Only uncanceled non-check payments qualify; check payments of any status
                        // go to the historical list instead.
                        if (!historicalPayment.CanceledDate.HasValue && historicalPayment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.NonCheck)
                        {
                            var waitingForApprovalPayment = WaitingForApprovalPayment.Create(historicalPayment, _customer);
                            waitingForApprovalPayment.PaymentCanceled += HandleWaitingForApprovalPaymentCanceled;
                            _waitingForApprovalPayments.Add(waitingForApprovalPayment);
                        }
                    }
                });
            }

            return new CollectionPresenter<WaitingForApprovalPayment>(_waitingForApprovalPayments);
        }

        /// <summary>
        /// Reloads when nothing is cached or the search text differs from the last one. For
        /// example, "abc" followed by "abc" returns the cache, while a later null triggers a
        /// reload. Null and empty text count as different, although both produce an unfiltered
        /// builder.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalPayment>> GetHistoricalPaymentsAsync(string searchText = null)
        {
            if (_historicalPayments == null || _lastSearchPatern != searchText)
            {
                _lastSearchPatern = searchText;
                _historicalPayments = new List<HistoricalPayment>();
                InitHistoricalPaymentsFilters(searchText);

                await CustomTaskScheduler.Schedule(() =>
                {
                    HistoricalPaymentCollection.LoadItems(_historicalPaymentCollectionFilterBuilder);
                    foreach (var historicalPayment in HistoricalPaymentCollection)
                    {
                        // Keeps every cancelled payment, non-check payments already Approved or
                        // Rejected, and every check payment. For example, an uncanceled non-check
                        // payment in NotDetermined is skipped here and appears in the waiting
                        // list.
                        if (historicalPayment.CanceledDate.HasValue ||
                            ((historicalPayment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.Approved || historicalPayment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.Rejected) &&
                             historicalPayment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.NonCheck) ||
                            historicalPayment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.Check)
                        {
                            var newHistoricalPayment = HistoricalPayment.Create(historicalPayment, _customer);
                            _historicalPayments.Add(newHistoricalPayment);
                        }
                    }
                });
            }

            return new CollectionPresenter<HistoricalPayment>(_historicalPayments);
        }

        /// <summary>
        /// Unhooks the cancel handlers from the cached rejected and waiting payments, then releases
        /// the editable payment. The historical list has no handlers to remove.
        /// </summary>
        public void Dispose()
        {
            UnhookAllEvents();
            DisposePayment();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Releases any previous editable payment first, so only one save handler is hooked at a
        /// time. The current user is read before scheduling and passed to the factory. PaymentSaved
        /// is attached only after the factory has run, which makes HandleOnPaymentSaved the point
        /// where saved payments enter the cached lists.
        /// </summary>
        protected async Task<EditablePayment> CreateEditablePaymentAsync(Func<User, EditablePayment> createEditablePaymentFunc)
        {
            DisposePayment();
            var user = ApplicationSessionContext.Instance.CurrentUser;

            await CustomTaskScheduler.Schedule(() =>
            {
                _editablePayment = createEditablePaymentFunc(user);
            });

            _editablePayment.PaymentSaved += HandleOnPaymentSaved;
            return _editablePayment;
        }

        /// <summary>
        /// Must run on the custom scheduler, because it loads business collections synchronously.
        /// The caller's filter is applied first, then the settlement and status filters (Created,
        /// Accepted, Delivered). The callback folds each order with unpaid items into a result that
        /// starts at default(T). With T int and r =&gt; r + 1 it counts them, so three unpaid
        /// orders give 3. With T bool and r =&gt; true, the scan stops at the first unpaid order.
        /// </summary>
        [SchedulerInvocationRequired]
        protected T GetOrdersWithUnpaidItems<T>(Action<FinalOrderCollectionFilterBuilder> setFilterAction, Func<T, T> setResultForUnpaidDocumentAction)
        {
            var result = default(T);

            var orderFilterBuilder = new FinalOrderCollectionFilterBuilder();
            setFilterAction(orderFilterBuilder);
            orderFilterBuilder.FilterFinalOrderMarkedForSettlement();
            orderFilterBuilder.FilterFinalOrdersWithStatuses(new[] { OrderStatus.Created, OrderStatus.Accepted, OrderStatus.Delivered });

            var finalOrders = _customer.BlCustomer.FinalOrders;
            finalOrders.LoadItems(orderFilterBuilder, null);

            var orderItemFilterBuilder = new ReadOnlyOrderItemCollectionFilterBuilder();
            orderItemFilterBuilder.FilterUnPaidOrderItemsOnly();

            foreach (var finalOrder in finalOrders)
            {
                var orderItems = finalOrder.OrderItems;
                // The same unpaid-only item filter is reused for every order; one unpaid item is
                // enough for the order to count.
                orderItems.LoadItems(orderItemFilterBuilder);
                if (orderItems.Count > 0)
                {
                    result = setResultForUnpaidDocumentAction(result);
                    // Casting through object lets generic code test a bool result. A true result
                    // ends the scan early; any other T, or a false result, keeps scanning every
                    // order.
                    if (typeof(T) == typeof(bool) && (bool)(object)result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Must run on the custom scheduler. The compensation counterpart of
        /// GetOrdersWithUnpaidItems: compensations marked for settlement, in the same statuses, with
        /// unpaid compensated items.
        /// </summary>
        [SchedulerInvocationRequired]
        protected T GetCompensationsWithUnpaidItems<T>(Action<BusinessLayer.Documents.Compensations.FinalCompensationCollectionFilterBuilder> setFilterAction, Func<T, T> setResultForUnpaidDocumentAction)
        {
            var result = default(T);

            var compensationFilterBuilder = new BusinessLayer.Documents.Compensations.FinalCompensationCollectionFilterBuilder();
            setFilterAction(compensationFilterBuilder);
            compensationFilterBuilder.FilterFinalCompensationMarkedForSettlement();
            compensationFilterBuilder.FilterFinalCompensationsWithStatuses(new[] { BusinessLayer.Documents.Compensations.CompensationStatus.Created, BusinessLayer.Documents.Compensations.CompensationStatus.Accepted, BusinessLayer.Documents.Compensations.CompensationStatus.Delivered });

            var finalCompensations = _customer.BlCustomer.FinalCompensations;
            finalCompensations.LoadItems(compensationFilterBuilder);

            var compensatedItemFilterBuilder = new BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItemCollectionFilterBuilder();
            compensatedItemFilterBuilder.FilterUnPaidCompensatedItemsOnly();

            foreach (var finalCompensation in finalCompensations)
            {
                var compensatedItems = finalCompensation.CompensatedItems;
                compensatedItems.LoadItems(compensatedItemFilterBuilder);
                // A single unpaid compensated item is enough for the compensation to count.
                if (compensatedItems.Any())
                {
                    result = setResultForUnpaidDocumentAction(result);
                    // Same early exit as for orders: for bool, the first true result ends the
                    // scan.
                    if (typeof(T) == typeof(bool) && (bool)(object)result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Must run on the custom scheduler. Loads the booking-sheet orders available to the
        /// current session user under the caller's filter. For each order it then loads only the
        /// unpaid product groups whose budget is accessible, reusing one group filter for all
        /// orders. A group counts when a relevant rebate is above zero, with null treated as zero.
        /// </summary>
        [SchedulerInvocationRequired]
        protected T GetBookingSheetOrdersWithUnpaidItems<T>(Action<BookingSheetOrderCollectionFilterBuilder> setFilterAction, Func<T, T> setResultForUnpaidDocumentAction)
        {
            var result = default(T);

            var bookingSheetOrders = _customer.BlCustomer.GetBookingSheetOrders(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            var orderFilterBuilder = new BookingSheetOrderCollectionFilterBuilder();
            setFilterAction(orderFilterBuilder);
            bookingSheetOrders.LoadItems(orderFilterBuilder);

            var productGroupFilterBuilder = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            productGroupFilterBuilder.FilterUnPaidBookingSheetProductGroupsOnly();
            productGroupFilterBuilder.FilterProductGroupsWithoutInaccessibleBudgetOnly();

            foreach (var bookingSheetOrder in bookingSheetOrders)
            {
                var hasUnpaidItems = false;
                // Official types count only ConfirmedRebate, while suggested types count either
                // rebate. Final types also require no CancelledDate, and any other type never
                // counts. For example, a ConfirmedSuggested order with a group at SuggestedRebate
                // 5 and ConfirmedRebate null counts, but an Official order with the same group
                // does not.
                switch (bookingSheetOrder.Type)
                {
                    case BookingSheetType.FinalOfficial:
                        var finalOfficialOrder = (FinalOfficialBookingSheetOrder)bookingSheetOrder;
                        var finalOfficialProductGroups = finalOfficialOrder.ProductGroups;
                        finalOfficialProductGroups.LoadItems(productGroupFilterBuilder);
                        if (finalOfficialProductGroups.Any(x => x.ConfirmedRebate.GetValueOrDefault() > 0m))
                        {
                            if (!finalOfficialOrder.CancelledDate.HasValue)
                            {
                                hasUnpaidItems = true;
                            }
                        }
                        break;
                    case BookingSheetType.FinalConfirmedSuggested:
                        var finalConfirmedSuggestedOrder = (FinalConfirmedSuggestedBookingSheetOrder)bookingSheetOrder;
                        var finalConfirmedSuggestedProductGroups = finalConfirmedSuggestedOrder.ProductGroups;
                        finalConfirmedSuggestedProductGroups.LoadItems(productGroupFilterBuilder);
                        if (finalConfirmedSuggestedProductGroups.Any(x => x.SuggestedRebate.GetValueOrDefault() > 0m || x.ConfirmedRebate.GetValueOrDefault() > 0m))
                        {
                            if (!finalConfirmedSuggestedOrder.CancelledDate.HasValue)
                            {
                                hasUnpaidItems = true;
                            }
                        }
                        break;
                    case BookingSheetType.Official:
                        var officialProductGroups = ((OfficialBookingSheetOrder)bookingSheetOrder).ProductGroups;
                        officialProductGroups.LoadItems(productGroupFilterBuilder);
                        if (officialProductGroups.Any(x => x.ConfirmedRebate.GetValueOrDefault() > 0m))
                        {
                            hasUnpaidItems = true;
                        }
                        break;
                    case BookingSheetType.ConfirmedSuggested:
                        var confirmedSuggestedProductGroups = ((ConfirmedSuggestedBookingSheetOrder)bookingSheetOrder).ProductGroups;
                        confirmedSuggestedProductGroups.LoadItems(productGroupFilterBuilder);
                        if (confirmedSuggestedProductGroups.Any(x => x.SuggestedRebate.GetValueOrDefault() > 0m || x.ConfirmedRebate.GetValueOrDefault() > 0m))
                        {
                            hasUnpaidItems = true;
                        }
                        break;
                }

                if (hasUnpaidItems)
                {
                    result = setResultForUnpaidDocumentAction(result);
                    if (typeof(T) == typeof(bool) && (bool)(object)result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        #endregion Protected Methods

        private void UnhookAllEvents()
        {
            UnhookRejectedPaymentsEvents();
            UnhookWaitingForApprovalPaymentsEvents();
        }

        /// <summary>
        /// Removes a cancelled rejected payment from the cached list and raises the removal event.
        /// </summary>
        private void HandleRejectedPaymentCanceled(object sender, HistoricalPayment historicalPayment)
        {
            var rejectedPayment = (RejectedPayment)sender;
            // The index is read before removal, so the event reports the position the item had. If
            // the item is no longer in the list, IndexOf gives -1 and Remove does nothing.
            var index = _rejectedPayments.IndexOf(rejectedPayment);
            _rejectedPayments.Remove(rejectedPayment);
            RejectedPaymentRemoved?.Invoke(this, new CollectionItemRemoveEventArgs<RejectedPayment>(rejectedPayment, index));
        }

        private void HandleWaitingForApprovalPaymentCanceled(object sender, HistoricalPayment historicalPayment)
        {
            var waitingForApprovalPayment = (WaitingForApprovalPayment)sender;
            // Same order as for rejected payments: index first, then removal, then the event.
            var index = _waitingForApprovalPayments.IndexOf(waitingForApprovalPayment);
            _waitingForApprovalPayments.Remove(waitingForApprovalPayment);
            RaiseWaitingForApprovalPaymentRemovedEvent(waitingForApprovalPayment, index);
        }

        /// <summary>
        /// Detaches the cancel handler from every cached rejected payment so their later
        /// cancellations no longer touch this presenter. Does nothing before the first load.
        /// </summary>
        private void UnhookRejectedPaymentsEvents()
        {
            if (_rejectedPayments != null)
            {
                foreach (var rejectedPayment in _rejectedPayments)
                {
                    rejectedPayment.PaymentCanceled -= HandleRejectedPaymentCanceled;
                }
            }
        }

        private void UnhookWaitingForApprovalPaymentsEvents()
        {
            if (_waitingForApprovalPayments != null)
            {
                foreach (var waitingForApprovalPayment in _waitingForApprovalPayments)
                {
                    waitingForApprovalPayment.PaymentCanceled -= HandleWaitingForApprovalPaymentCanceled;
                }
            }
        }

        private void RaiseHistoricalPaymentAddedEvent(HistoricalPayment historicalPayment, int index)
        {
            HistoricalPaymentAdded?.Invoke(this, new CollectionItemAddEventArgs<HistoricalPayment>(historicalPayment, index));
        }

        private void RaiseWaitingForApprovalPaymentRemovedEvent(WaitingForApprovalPayment waitingForApprovalPayment, int index)
        {
            WaitingForApprovalPaymentRemoved?.Invoke(this, new CollectionItemRemoveEventArgs<WaitingForApprovalPayment>(waitingForApprovalPayment, index));
        }

        /// <summary>
        /// Runs when the current editable payment is saved. A waiting-for-approval result is
        /// checked first: it is inserted in date order and its cancel handler hooked. A historical
        /// result is added only if it matches the current historical filter. If the matching list
        /// has not been loaded, the add event still fires, with index 0. A saved payment of any
        /// other type ends in InvalidOperationException.
        /// </summary>
        private async void HandleOnPaymentSaved(object sender, HistoricalPaymentBase historicalPaymentBase)
        {
            WaitingForApprovalPayment waitingForApprovalPayment = historicalPaymentBase as WaitingForApprovalPayment;
            HistoricalPayment historicalPayment = historicalPaymentBase as HistoricalPayment;

            var newIndex = 0;

            if (waitingForApprovalPayment != null)
            {
                if (_waitingForApprovalPayments != null)
                {
                    newIndex = FindWaitingForApprovalPaymentIndexForInsert(waitingForApprovalPayment);
                    _waitingForApprovalPayments.Insert(newIndex, waitingForApprovalPayment);
                    waitingForApprovalPayment.PaymentCanceled += HandleWaitingForApprovalPaymentCanceled;
                }
                RaiseWaitingForApprovalPaymentAddedEvent(waitingForApprovalPayment, newIndex);
            }
            else if (historicalPayment != null)
            {
                // Reloads the shared collection under the last search filter, so a payment outside
                // the current search is neither inserted nor announced.
                if (await IsPaymentOrderInCollection(historicalPayment))
                {
                    if (_historicalPayments != null)
                    {
                        newIndex = FindHistoricalPaymentIndexForInsert(historicalPayment);
                        _historicalPayments.Insert(newIndex, historicalPayment);
                    }
                    RaiseHistoricalPaymentAddedEvent(historicalPayment, newIndex);
                }
            }
            else
            {
                throw new InvalidOperationException("Invalid payment type: " + historicalPaymentBase.GetType().Name);
            }
        }

        private void RaiseWaitingForApprovalPaymentAddedEvent(WaitingForApprovalPayment waitingForApprovalPayment, int newIndex)
        {
            WaitingForApprovalPaymentAdded?.Invoke(this, new CollectionItemAddEventArgs<WaitingForApprovalPayment>(waitingForApprovalPayment, newIndex));
        }

        /// <summary>
        /// Returns the position of the first cached payment created no later than the new one. In a
        /// list ordered newest first, this keeps the order, and ties go before existing items. For
        /// example, dates 10, 8 and 5 with a new 7 give index 2; an empty or unloaded list gives 0.
        /// </summary>
        private int FindHistoricalPaymentIndexForInsert(HistoricalPayment historicalPayment)
        {
            var index = 0;
            if (_historicalPayments != null)
            {
                foreach (var hp in _historicalPayments)
                {
                    if (hp.CreatedDate <= historicalPayment.CreatedDate)
                    {
                        break;
                    }
                    index++;
                }
            }
            return index;
        }

        /// <summary>
        /// Same rule as FindHistoricalPaymentIndexForInsert, applied to the waiting-for-approval
        /// list.
        /// </summary>
        private int FindWaitingForApprovalPaymentIndexForInsert(WaitingForApprovalPayment waitingForApprovalPayment)
        {
            var index = 0;
            if (_waitingForApprovalPayments != null)
            {
                foreach (var waitingForApprovalPaymentItem in _waitingForApprovalPayments)
                {
                    if (waitingForApprovalPaymentItem.CreatedDate <= waitingForApprovalPayment.CreatedDate)
                    {
                        break;
                    }
                    index++;
                }
            }
            return index;
        }

        /// <summary>
        /// Null or whitespace-only search text yields a builder with no fulltext filter.
        /// </summary>
        private void InitHistoricalPaymentsFilters(string fulltextSearch = null)
        {
            _historicalPaymentCollectionFilterBuilder = new HistoricalPaymentCollectionFilterBuilder();
            if (!string.IsNullOrWhiteSpace(fulltextSearch))
            {
                _historicalPaymentCollectionFilterBuilder.FilterPaymentsUsingFulltext(fulltextSearch);
            }
        }

        /// <summary>
        /// Answers whether the saved payment is among the customer's historical payments under the
        /// last search filter. If no historical load has run yet, it builds an unfiltered builder
        /// first. The id is read and the collection loaded inside one scheduled action.
        /// </summary>
        private async Task<bool> IsPaymentOrderInCollection(HistoricalPayment historicalPayment)
        {
            bool result = false;
            if (_historicalPaymentCollectionFilterBuilder == null)
            {
                InitHistoricalPaymentsFilters();
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                int historicalPaymentInternalId = historicalPayment.HistoricalPaymentBl.PaymentInternalId;
                HistoricalPaymentCollection.LoadItems(_historicalPaymentCollectionFilterBuilder);
                result = HistoricalPaymentCollection.GetPayment(historicalPaymentInternalId) != null;
            });

            return result;
        }

        /// <summary>
        /// Detaches the save handler and then disposes the business payment. Does nothing when no
        /// editable payment has been created.
        /// </summary>
        private void DisposePayment()
        {
            if (_editablePayment != null)
            {
                _editablePayment.PaymentSaved -= HandleOnPaymentSaved;
                _editablePayment.InternalDispose();
            }
        }
    }
}
