/*
 * Runs the pricing of one document on background tasks and reports the results through events.
 * Initialize cancels earlier work and swaps in a new PricingCancellationToken. It then starts a
 * task that waits for the previous tasks, reloads discounts, clears item storage and queues every
 * item for recalculation and manual-discount lookup. RequestDocumentItem and
 * RequestManualDiscounts add to lock-guarded queues and start a worker only when no worker is
 * still draining that queue; each worker first waits for the initialization task. Initialization
 * and recalculation runs register a TaskCompletionSource with PricingWaiting, which is passed to
 * the Finished handlers, or set here when no handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Notifications;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    internal class PricingCalculator
    {

        #region Events
        /// <summary>
        /// These events are not raised by this class: Recalculate adds their handlers to each
        /// RecalculateTask, so they run on the worker thread with that task as the sender.
        /// </summary>
        internal event EventHandler<NotifyDocumentItemRecalculatedEventArgs> DocumentItemRecalculated;
        internal event EventHandler<NotifyDocumentRecalculatedEventArgs> DocumentRecalculated;
        internal event EventHandler<NotifyLoadManualDiscountsFinishedEventArgs> ManualDiscountsLoaded;
        internal event EventHandler<NotifyDocumentInitilizationFinishedEventArgs> InitilizationFinished;

        /// <summary>
        /// Handlers receive the completion source that PricingWaiting tracks for a recalculation
        /// run and must complete it. When no handler is attached, the continuation sets it to true.
        /// </summary>
        internal event EventHandler<TaskCompletionSource<object>> RecalculateFinished;

        #endregion

        #region Constructors
        internal PricingCalculator(PricingSettings pricingSettings)
        {
            _pricingSettings = pricingSettings;
            _pricingWaiting = new PricingWaiting();

            _listRequestDocumentItemIdLock = new object();
            _allowedRequestManualDiscountsLock = new object();
            _listRequestManualDiscountsLock = new object();

            _listRequestDocumentItemId = new List<Tuple<int, bool>>();
            _listRequestManualDiscounts = new List<ManualDiscountPricingItem>();
            // Created with a null argument and shared. The initialization task reloads it through
            // InitializeTask, and the recalculation and manual-discount workers read it only after
            // waiting for that task.
            _availableDiscountCollection = new DiscountCollection(null);
            _actualAvailableManualDiscountsForDocument = new List<Discount>();

            var documentItemRepository = new DocumentItemRepository();
            var productStorage = new ProductStorage(new ProductRepository());
            // The item storage is built once and outlives every Initialize. Each initialization
            // sets SalesTeamInternalId on it and clears it rather than building a new one.
            _documentItemStorage = new DocumentItemStorage(documentItemRepository, productStorage, _pricingSettings);
        } 
        #endregion

        #region Properties
        /// <summary>
        /// True while PricingWaiting reports an unfinished registered task. Only Initialize and
        /// RequestDocumentItem register tasks, so a manual-discount run alone does not count.
        /// </summary>
        internal bool PricingRunning => _pricingWaiting.ExistSomeUncompletedTask();

        internal bool ManualDiscountsRunning => TaskManualDiscountsRunning;

        /// <summary>
        /// A null task counts as not running, as do the final states RanToCompletion, Faulted and
        /// Canceled. Created is not listed because Task.Run returns tasks that are already
        /// scheduled.
        /// </summary>
        private bool TaskRecalculateRunning =>
            _actualTaskRecalculate != null &&
            (_actualTaskRecalculate.Status.Equals(TaskStatus.Running) ||
             _actualTaskRecalculate.Status.Equals(TaskStatus.WaitingForActivation) ||
             _actualTaskRecalculate.Status.Equals(TaskStatus.WaitingToRun));

        private bool TaskManualDiscountsRunning =>
            _actualTaskManualDiscounts != null &&
            (_actualTaskManualDiscounts.Status.Equals(TaskStatus.Running) ||
             _actualTaskManualDiscounts.Status.Equals(TaskStatus.WaitingForActivation) ||
             _actualTaskManualDiscounts.Status.Equals(TaskStatus.WaitingToRun));

        #endregion

        #region Initilization
        internal void Initialize(DocumentSettings documentSettings)
        {
            _documentSettings = documentSettings;
            // A missing sales team id becomes 0.
            _documentItemStorage.SalesTeamInternalId = _documentSettings.SalesTeamInternalId ?? default(int);

            // The old token is fully cancelled and both queues are cleared before the token is
            // replaced. Tasks already running keep the old token object, so they see the
            // cancellation.
            CancelRunningOperations(false);
            _cancelTokenSource = new PricingCancellationToken();

            // Copied to locals before the field is reassigned. Otherwise the lambda could read the
            // new _actualTaskInitialized and wait on its own task.
            var taskInitialized = _actualTaskInitialized;
            var taskRecalculate = _actualTaskRecalculate;
            var taskManualDiscounts = _actualTaskManualDiscounts;
            var cancelTokenSource = _cancelTokenSource;

            // Passing the token means that if it is cancelled before the task starts, the task
            // ends Canceled without running. The continuation below fires either way.
            _actualTaskInitialized = Task.Run(() => InititializedDocument(taskInitialized, taskRecalculate, taskManualDiscounts, cancelTokenSource), _cancelTokenSource.Token);

            var initializontaskCompletionSource = new TaskCompletionSource<object>();
            _pricingWaiting.AddTask(initializontaskCompletionSource.Task);

            // The continuation runs for every final status. It passes a copy of the
            // manual-discount list as it stands at that moment.
            _actualTaskInitialized.ConfigureAwait(false).GetAwaiter().OnCompleted(() =>
            {
                TaskInitializedContinuation(new NotifyDocumentInitilizationFinishedEventArgs(initializontaskCompletionSource, _actualAvailableManualDiscountsForDocument.ToList()));
            });
        }

        /// <summary>
        /// Waits for the previous initialization, recalculation and manual-discount tasks, up to 60
        /// seconds each, so no old worker still uses the shared discount collection or item storage
        /// while they are reloaded and cleared. It then queues each item id on its own with
        /// initializeItem true, one manual-discount request per item, and a final null request.
        /// </summary>
        private void InititializedDocument(Task taskInitialized, Task taskRecalculate, Task taskManualDiscounts, PricingCancellationToken cancelTokenSource)
        {
            WaitForTaskEvenIfCancelled(taskInitialized);
            WaitForTaskEvenIfCancelled(taskRecalculate);
            WaitForTaskEvenIfCancelled(taskManualDiscounts);

            var initializeTask = new InitializeTask(_documentSettings, cancelTokenSource, _availableDiscountCollection, _documentItemStorage);
            initializeTask.ReloadDiscounts();

            _actualAvailableManualDiscountsForDocument = _availableDiscountCollection.GetAvailableManualDiscountsForDocument();

            initializeTask.ClearDocumentItemStorage();

            // Only a full cancel stops here. After an item-only cancel, initialization goes on and
            // only the recalculation requests below are skipped.
            if (cancelTokenSource.IsCancellationInitializeRequested)
                return;

            var documentItemInternalIds = initializeTask.GetDocumentItemIds();

            foreach (var item in documentItemInternalIds)
            {
                if (cancelTokenSource.IsCancellationInitializeRequested)
                    return;
                if (!cancelTokenSource.IsCancellationRecalculateRequested)
                    RequestDocumentItem(new List<int> { item }, true);

                // These requests still go out after an item-only cancel. The id travels as a
                // string, and the manual-discount worker parses it back with Convert.ToInt32 for
                // Item-type requests.
                if (!cancelTokenSource.IsCancellationManualDiscountsRequested)
                RequestManualDiscounts(new ManualDiscountPricingRowItem(item.ToString()));
            }

            // The null request reaches the worker as a null document item, which it passes on to
            // ManualDiscountTask.
            if (!cancelTokenSource.IsCancellationManualDiscountsRequested)
                RequestManualDiscounts(null);
        }
        #endregion

        /// <summary>
        /// Enqueues one (id, initializeItem) pair per id. It then starts a recalculation task
        /// unless one is running and has not yet reported its queue empty. Example: while a worker
        /// drains, calls for ids 3 and 4 only enqueue, and that same worker recalculates them.
        /// </summary>
        internal void RequestDocumentItem(IEnumerable<int> documentItemInternalIds, bool initializeItem)
        {
            lock (_listRequestDocumentItemIdLock)
            {
                _listRequestDocumentItemId.AddRange(documentItemInternalIds.Select(x => new Tuple<int, bool>(x, initializeItem)));
            }

            lock (_allowedCreateRecalculateLock)
            {
                // With no task yet, TaskRecalculateRunning is false, so the first request starts
                // one even though the flag starts false. The worker sets the flag back to true
                // only when it finds the queue empty.
                if (TaskRecalculateRunning && !_allowedCreateRecalculate)
                    return;
                _allowedCreateRecalculate = false;

                var taskInitialized = _actualTaskInitialized;
                var cancelTokenSource = _cancelTokenSource;

                // Requires a prior Initialize, since _cancelTokenSource.Token is read here. After
                // any cancel and before the next Initialize, the token is already cancelled, so
                // the new task ends Canceled without running and only its continuation fires.
                _actualTaskRecalculate = Task.Run(() => Recalculate(taskInitialized, cancelTokenSource), _cancelTokenSource.Token);

                var recalculatetaskCompletionSource = new TaskCompletionSource<object>();
                _pricingWaiting.AddTask(recalculatetaskCompletionSource.Task);

                // Fires for every final status, so the registered completion source is handed on.
                // Recalculate logs and swallows its own exceptions.
                _actualTaskRecalculate.ConfigureAwait(false).GetAwaiter().OnCompleted(() =>
                {
                    TaskRecalculateContinuation(recalculatetaskCompletionSource);
                });
            }

        }

        /// <summary>
        /// Queues every item of the document with initializeItem false. InitializeTask is built
        /// only to read the ids, and nothing waits for initialization here because the
        /// recalculation worker does that.
        /// </summary>
        internal void RequestDocument()
        {
            var initializeTask = new InitializeTask(_documentSettings, _cancelTokenSource, _availableDiscountCollection, _documentItemStorage);
            var documentItemInternalIds = initializeTask.GetDocumentItemIds();

            RequestDocumentItem(documentItemInternalIds, false);
        }

        internal void RequestManualDiscounts(ManualDiscountPricingItem manualDiscoutItem)
        {
            LoadAvailableManualDiscounts(manualDiscoutItem);
        }

        #region ManualDiscounts
        /// <summary>
        /// Always enqueues; a new task is started only when none is running, or when the running one
        /// has already found the queue empty and set the flag; otherwise the running task picks the
        /// request up.
        /// </summary>
        private void LoadAvailableManualDiscounts(ManualDiscountPricingItem pricingItem)
        {
            lock (_listRequestManualDiscountsLock)
            {
                _listRequestManualDiscounts.Add(pricingItem);
            }

            lock (_allowedRequestManualDiscountsLock)
            {
                if (TaskManualDiscountsRunning && !_allowedRequestManualDiscounts)
                    return;
                // Cleared so further requests during this run only enqueue, until the run finds the
                // queue empty and sets it again.
                _allowedRequestManualDiscounts = false;

                var taskInitialized = _actualTaskInitialized;
                var cancelTokenSource = _cancelTokenSource;
                // Not started with the token: an item-only cancel cancels it too, yet manual
                // discounts go on; the task itself stops on a full cancel.
                _actualTaskManualDiscounts = Task.Run(() => AvailableManualDiscounts(taskInitialized, cancelTokenSource));

                var taskManualDiscounts = _actualTaskManualDiscounts;
                var continuation = _actualTaskManualDiscounts.ConfigureAwait(false).GetAwaiter();
                continuation.OnCompleted(() =>
                {
                    if (taskManualDiscounts.Status == TaskStatus.Canceled)
                        return;
                    // A faulted task would rethrow here, outside any caller; it is logged as
                    // Recalculate logs its faults.
                    if (taskManualDiscounts.IsFaulted)
                    {
                        BusinessLayerStateInternal.Instance.Log(taskManualDiscounts.Exception.ToString());
                        return;
                    }
                    HandleOnManualDiscountsLoaded(continuation.GetResult());
                });
            }
        }

        /// <summary>
        /// Holds the queue lock for the whole drain, so a caller enqueueing meanwhile blocks until
        /// this run has set the flag and released the lock. After waiting for initialization, it
        /// turns each request into a document item and collects the results for the continuation.
        /// </summary>
        private List<NotifyLoadManualDiscountsFinishedEventArgs> AvailableManualDiscounts(Task taskInitialized, PricingCancellationToken cancelTokenSource)
        {
            var result = new List<NotifyLoadManualDiscountsFinishedEventArgs>();
            WaitForTaskEvenIfCancelled(taskInitialized);

            var manualDiscountTask = new ManualDiscountTask(_availableDiscountCollection);
            lock (_listRequestManualDiscountsLock)
            {
                while (_listRequestManualDiscounts.Count > 0)
                {
                    // Returning here leaves the flag unset, and the results collected so far are
                    // still raised. Later requests still start a task, since this one is then no
                    // longer running.
                    if (cancelTokenSource.IsCancellationManualDiscountsRequested)
                        return result;

                    var manualDiscountPricingItem = _listRequestManualDiscounts[0];
                    _listRequestManualDiscounts.RemoveAt(0);

                    // Removes every later entry equal to the taken one by Equals, null included.
                    // Example: [A, null, A, B] becomes [null, B] once A is taken.
                    var count = _listRequestManualDiscounts.IndexOf(manualDiscountPricingItem);
                    while (count >= 0)
                    {
                        _listRequestManualDiscounts.RemoveAt(count);
                        count = _listRequestManualDiscounts.IndexOf(manualDiscountPricingItem);
                    }

                    DocumentItem documentItem = null;
                    if (manualDiscountPricingItem != null)
                    {
                        if (manualDiscountPricingItem.Type == ManualDiscountPricingItemType.Item)
                        {
                            // A blank id gives a null item. A non-numeric id makes Convert.ToInt32
                            // throw FormatException, which faults the task and is logged by the
                            // continuation.
                            documentItem = string.IsNullOrWhiteSpace(manualDiscountPricingItem.DocumentId) ? null : _documentItemStorage.GetDocumentItem(_documentSettings.TemporaryDocumentId, Convert.ToInt32(manualDiscountPricingItem.DocumentId), false);
                        }
                        else if (manualDiscountPricingItem.Type == ManualDiscountPricingItemType.Product)
                        {
                            // The cast relies on Product-type requests being
                            // ManualDiscountPricingProductItem; any other class throws
                            // InvalidCastException here.
                            var productItem = (ManualDiscountPricingProductItem)manualDiscountPricingItem;
                            documentItem = _documentItemStorage.GetProductItem(productItem.Product, productItem.RowType);
                        }
                    }

                    // Other request types, and null requests, reach this call with a null document
                    // item.
                    LoadAvailableManualDiscounts(manualDiscountTask, documentItem, result);
                }

                // Set while the empty queue is still held, so a request queued after this starts
                // a new task instead of waiting for one that has ended.
                lock (_allowedRequestManualDiscountsLock)
                {
                    _allowedRequestManualDiscounts = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Null results are dropped, so the list holds at most one entry per dequeued request.
        /// </summary>
        private static void LoadAvailableManualDiscounts(ManualDiscountTask manualDiscountTask, DocumentItem documentItem,
        List<NotifyLoadManualDiscountsFinishedEventArgs> result)
        {

            var notifyLoadManualDiscountsFinishedEventArgs = manualDiscountTask.AvailableManualDiscounts(documentItem);
            if (notifyLoadManualDiscountsFinishedEventArgs != null)
                result.Add(notifyLoadManualDiscountsFinishedEventArgs);
        }
        #endregion

        #region CPALCancelTokens
        /// <summary>
        /// Blocks on the tasks registered with PricingWaiting; manual-discount runs are not among
        /// them.
        /// </summary>
        internal void WaitAllOperations()
        {
            _pricingWaiting.WaitAllOperations();
        }

        /// <summary>
        /// An item-only cancel clears only the item queue and leaves queued manual-discount
        /// requests for their worker; a full cancel clears both. The token is not replaced here,
        /// only in Initialize.
        /// </summary>
        internal void CancelRunningOperations(bool onlyDocumentItemOperations)
        {
            if (_cancelTokenSource != null)
            {
                if (onlyDocumentItemOperations)
                    _cancelTokenSource.CancelDocumentItemRecalculationOnly();
                else
                    _cancelTokenSource.CancelAll();
            }

            lock (_listRequestDocumentItemIdLock)
            {
                _listRequestDocumentItemId.Clear();
            }

            if (!onlyDocumentItemOperations)
            {
                lock (_listRequestManualDiscountsLock)
                {
                    _listRequestManualDiscounts.Clear();
                }
            }
        }
        #endregion

        #region Continuations
        /// <summary>
        /// With a handler attached, completing the source is left to the handler; otherwise it is
        /// set to true here.
        /// </summary>
        private void TaskInitializedContinuation(NotifyDocumentInitilizationFinishedEventArgs notifyDocumentInitilizationFinishedEventArgs)
        {
            if (InitilizationFinished != null)
                InitilizationFinished.Invoke(this, notifyDocumentInitilizationFinishedEventArgs);
            else
                notifyDocumentInitilizationFinishedEventArgs.TaskCompletion.SetResult(true);
        }

        private void TaskRecalculateContinuation(TaskCompletionSource<object> task)
        {
            if (RecalculateFinished != null)
                RecalculateFinished.Invoke(this, task);
            else
                task.SetResult(true);
        }

        /// <summary>
        /// Raised once per collected result; with no handler attached, the results are dropped.
        /// </summary>
        private void HandleOnManualDiscountsLoaded(List<NotifyLoadManualDiscountsFinishedEventArgs> result)
        {
            foreach (var args in result)
            {
                if (ManualDiscountsLoaded != null)
                    ManualDiscountsLoaded.Invoke(this, args);
            }
        }
        #endregion

        #region Recalculate
        /// <summary>
        /// One run waits for initialization, drains the item queue with duplicates merged,
        /// recalculates the document totals once, then recurses while new ids have arrived. The
        /// list lock is held for the whole drain, so enqueueing callers wait until it ends.
        /// </summary>
        private void Recalculate(Task taskInitialized, PricingCancellationToken cancelTokenSource)
        {
            try
            {
                //wait for initialized
                WaitForTaskEvenIfCancelled(taskInitialized);

                var recalculateTask = new RecalculateTask(_documentSettings, _availableDiscountCollection, _documentItemStorage, _pricingSettings);
                // The += adds the handlers this calculator has now; handlers subscribed later
                // reach only later runs.
                recalculateTask.DocumentItemRecalculated += DocumentItemRecalculated;
                recalculateTask.DocumentRecalculated += DocumentRecalculated;

                bool allowedCreateRecalculateTEMP;
                lock (_listRequestDocumentItemIdLock)
                {
                    while (_listRequestDocumentItemId.Count > 0)
                    {
                        if (cancelTokenSource.IsCancellationRecalculateRequested)
                            return;

                        // Taken from the front. A later entry for the same id is dropped if the
                        // taken entry initializes or the later one does not. Example: after
                        // (5,false) is taken from [(5,false),(5,true),(5,false)], only (5,true)
                        // stays and is taken next.
                        var documentItem = _listRequestDocumentItemId[0];
                        _listRequestDocumentItemId.RemoveAt(0);

                        //nemuzou byt duplicitni
                        var count = _listRequestDocumentItemId.FindIndex(x => (documentItem.Item2 || !x.Item2) && x.Item1 == documentItem.Item1);
                        while (count >= 0)
                        {
                            _listRequestDocumentItemId.RemoveAt(count);
                            count = _listRequestDocumentItemId.FindIndex(x => (documentItem.Item2 || !x.Item2) && x.Item1 == documentItem.Item1);
                        }

                        var documentItemForProduct = _documentItemStorage.GetDocumentItem(_documentSettings.TemporaryDocumentId, documentItem.Item1, true);

                        // Combo members are recalculated without initialization even for an
                        // initialize request. The combo row is then totalled from them.
                        if (documentItemForProduct.Type.Equals(DocumentItemType.ComboProductRow))
                        {
                            foreach (var documentItemPart in documentItemForProduct.ComboMembers)
                            {
                                recalculateTask.RecalculateDocumentItem(documentItemPart, false, cancelTokenSource);
                            }

                            recalculateTask.RecalculateComboProduct(documentItemForProduct);
                        }
                        else
                        {
                            recalculateTask.RecalculateDocumentItem(documentItemForProduct, documentItem.Item2, cancelTokenSource);
                        }
                    }
                }

                if (cancelTokenSource.IsCancellationRecalculateRequested)
                    return;
                // Totals are recalculated once per drain, after every item, and skipped when the
                // run was cancelled.
                recalculateTask.RecalculateDocument(_documentItemStorage);

                if (cancelTokenSource.IsCancellationRecalculateRequested)
                    return;
                lock (_allowedCreateRecalculateLock)
                {
                    // True only if the queue is empty now. Ids queued after the loop released the
                    // list lock make it false, and the call below drains them on this same thread
                    // instead of starting a new task.
                    _allowedCreateRecalculate = allowedCreateRecalculateTEMP = _listRequestDocumentItemId.Count == 0;
                }

                if (!allowedCreateRecalculateTEMP)
                    Recalculate(taskInitialized, cancelTokenSource);
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so the task completes normally and its
                // continuation hands on the completion source. The flag is not updated on this
                // path.
                BusinessLayerStateInternal.Instance.Log(e.ToString());
            }
        }
        #endregion

        #region CPALPrivateUtilities
        /// <summary>
        /// Waits up to 60000 ms and skips a null task. A cancelled or faulted task surfaces as
        /// AggregateException, which is swallowed so the caller continues. A timeout throws a plain
        /// Exception that is not caught here.
        /// </summary>
        private void WaitForTaskEvenIfCancelled(Task task)
        {
            try
            {
                task?.Wait(60000);
                if (task != null && !task.IsCompleted)
                    throw new Exception("Bl WaitForTaskEvenIfCancelled is not completed.");
            }
            catch (AggregateException)
            {
                // Wait method should not throw exception if this tasks was cancelled
            }
        }
        #endregion

        #region Attributes
        private readonly PricingSettings _pricingSettings;
        private DocumentSettings _documentSettings;
        /// <summary>
        /// Replaced by each Initialize. Workers capture the instance that is current when they
        /// start, so a new token does not affect older workers.
        /// </summary>
        private PricingCancellationToken _cancelTokenSource;
        private Task _actualTaskInitialized;
        private Task _actualTaskRecalculate;
        private Task<List<NotifyLoadManualDiscountsFinishedEventArgs>> _actualTaskManualDiscounts;
        private readonly PricingWaiting _pricingWaiting;
        /// <summary>
        /// Pairs of document item id and initializeItem flag.
        /// </summary>
        private readonly List<Tuple<int, bool>> _listRequestDocumentItemId;
        private readonly List<ManualDiscountPricingItem> _listRequestManualDiscounts;

        private readonly DiscountCollection _availableDiscountCollection;
        private List<Discount> _actualAvailableManualDiscountsForDocument;
        private readonly DocumentItemStorage _documentItemStorage;

        /// <summary>
        /// Set by the recalculation worker when it finds the queue empty, and read and cleared by
        /// RequestDocumentItem, all under _allowedCreateRecalculateLock.
        /// </summary>
        private bool _allowedCreateRecalculate;
        private readonly object _allowedCreateRecalculateLock = new object();
        private bool _allowedRequestManualDiscounts;
        private readonly object _allowedRequestManualDiscountsLock;
        private readonly object _listRequestManualDiscountsLock;
        private readonly object _listRequestDocumentItemIdLock;
        #endregion
    }

    /// <summary>
    /// One cancellation serves three kinds of work: recalculation sees any cancel, while
    /// initialization and manual discounts see only a full one. Example: after
    /// CancelDocumentItemRecalculationOnly, IsCancellationRecalculateRequested is true and the
    /// other two are false.
    /// </summary>
    internal class PricingCancellationToken : CancellationTokenSource
    {
        internal bool IsCancellationRecalculateRequested => IsCancellationRequested;

        internal bool IsCancellationInitializeRequested => IsCancellationRequested && !_onlyCancelingDocumentItemRecalculation;

        internal bool IsCancellationManualDiscountsRequested => IsCancellationRequested && !_onlyCancelingDocumentItemRecalculation;

        internal void CancelDocumentItemRecalculationOnly()
        {
            _onlyCancelingDocumentItemRecalculation = true;
            Cancel();
        }

        /// <summary>
        /// Also after an item-only cancel, a full cancel stops initialization and manual discounts.
        /// </summary>
        internal void CancelAll()
        {
            _onlyCancelingDocumentItemRecalculation = false;
            Cancel();
        }

        #region Attributes
        /// <summary>
        /// True after an item-only cancel; it hides the cancellation from the initialization and
        /// manual-discount checks.
        /// </summary>
        private bool _onlyCancelingDocumentItemRecalculation;
        #endregion

    }
}
