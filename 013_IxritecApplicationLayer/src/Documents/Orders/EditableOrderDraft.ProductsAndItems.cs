/*
 * Builds the product list presenters for the draft's ordered and source products, counts ordered
 * items, runs order validation for several purposes, passes Excel import calls to a rapid
 * order-taking helper, manages mail notification recipients and tears it all down in Dispose.
 * Business-layer work runs inside CustomTaskScheduler.Schedule; the lambdas write into captured
 * locals that are read only after the await, and presenters are built from them afterwards.
 * Presenters live in _orderedProducts and _sourceProducts, and each rebuild unhooks and disposes
 * the previous one first, so a caller should drop an old presenter once it asks for a new one. The
 * validation methods either swap in a temporary OrderValidation or refresh the draft's own, and
 * then read the failures of one failure type from it. In quick order mode, product ids go through
 * PrepareProductIdsForQuickOrderAsync to get vendor codes and barcodes before the presenter is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Dialogs;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Products;
using DalleZo.Core.Interfaces.IO;
using DalleZo.IssueReporter.Contract;
using DalleZo.StorageManager.Contract;
using System.Linq.Expressions;
using Ixritec.ApplicationLayer.Campaigns;


#nullable enable

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public partial class EditableOrderDraft
    {
        /// <summary>
        /// Computed on every read, so it always returns the current _orderDraft, typed as the
        /// business-layer draft that the validation code below calls into.
        /// </summary>
        private Ixritec.BusinessLayer.Documents.Orders.OrderDraft _blOrderDraft => _orderDraft;

        /// <summary>
        /// Builds a new presenter over the products already in the order. The sorting is always "as
        /// ordered, ascending" and ignores _productSorting. The presenter from any earlier call is
        /// disposed here, so only the latest returned instance stays usable.
        /// </summary>
        public async Task<OrderProductListPresenter> GetAllOrderedProductsAsync()
        {
            if (_orderedProducts != null)
            {
                // The handler is detached before Dispose so the draft stops hearing change events
                // from a presenter that is being discarded.
                _orderedProducts.OrderedProductsChanged -= HandleOrderProductListPresenterOrderedProductsChanged;
                _orderedProducts.Dispose();
            }

            // Cleared before the await, so that if loading throws, the field does not keep
            // pointing at the disposed presenter.
            _orderedProducts = null;
            List<OrderProductsKey>? orderedProductIdsMatchesFilter = null;
            Tuple<OrderProductCollection, List<int>, OrderProductCollection> loadedProductsCollection = null;
            // The lambda fills loadedProductsCollection and orderedProductIdsMatchesFilter. Both
            // are null until the scheduled work completes, so they must not be read before this
            // await.
            await CustomTaskScheduler.Schedule(() =>
                {
                    var productSortingOrdered = GetOrderSortingBuilder(new BuiltInOrderProductSorting(OrderProductSorting.ProductAsOrderedAscending));
                    // Item1 is the product collection the presenter wraps, and Item2 is a list of
                    // integer product ids that is passed on as the full id list. Item3 is not used
                    // in this method.
                    loadedProductsCollection = LoadAllAvailableProductCollectionIfNecessary(productSortingOrdered);
                    // Ordered product ids in the same ascending-as-ordered sort. They are wrapped
                    // as keys here, and the standard branch turns them back into strings.
                    var orderedProductIds = GetOrderedProductsIds(loadedProductsCollection.Item1, productSortingOrdered);
                    orderedProductIdsMatchesFilter = orderedProductIds
                        .Select(x => new OrderProductsKey(x))
                        .ToList();
                }
            );

            if (OrderMode.IsQuickOrderModeEnabled)
            {
                OrderItemCollectionFilterBuilder quickOrderReadOnlyOrdersFilterBuilder = new OrderItemCollectionFilterBuilder();
                quickOrderReadOnlyOrdersFilterBuilder.FilerOnlyOrdered(); // pro rychlou objednávku filtrovat uz objednane produkty produkty
                // Two key lists are sent: every loaded product id with no filter, and the ordered
                // ids with an ordered-only filter. The code reads result index 0 as vendor codes
                // and index 1 as barcodes, so the two entries must stay in this order.
                var barCodesAndVendorCodes = await PrepareProductIdsForQuickOrderAsync(new List<(List<OrderProductsKey>, OrderItemCollectionFilterBuilder?)>
                    {
                        (loadedProductsCollection.Item2.Select(x => new OrderProductsKey(x)).ToList(), null),
                        (orderedProductIdsMatchesFilter!, quickOrderReadOnlyOrdersFilterBuilder),
                    }
                );

                var vendorCodes = barCodesAndVendorCodes[0];
                var barCodes = barCodesAndVendorCodes![1];

                // The third argument is where GetSourceProductsAsync passes _isAnyFilterActive.
                // Here it is always false, so the ordered list never presents itself as filtered.
                _orderedProducts = new QuickOrderProductListPresenter(loadedProductsCollection.Item1, this, false, barCodes,
                    vendorCodes, OrderProductListPresenterType.Ordered);
                _orderedProducts.OrderedProductsChanged += HandleOrderProductListPresenterOrderedProductsChanged;
            }
            else
            {
                // The standard presenter takes string ids: the ProductInternalId of each ordered
                // key, and every loaded id from Item2.
                _orderedProducts = new StandardOrderProductListPresenter(loadedProductsCollection.Item1, this, false,
                    orderedProductIdsMatchesFilter?.Select(x => x.ProductInternalId.ToString()).ToList(),
                    loadedProductsCollection.Item2.Select(x => x.ToString()).ToList(), OrderProductListPresenterType.Ordered);
                _orderedProducts.OrderedProductsChanged += HandleOrderProductListPresenterOrderedProductsChanged;
            }

            return _orderedProducts;
        }

        /// <summary>
        /// Computed only while _orderedItemsIds is null. Later calls return the count of the cached
        /// list without reloading anything, so the cached list must be reset to null before a new
        /// count can be computed.
        /// </summary>
        public async Task<int> GetOrderedItemsCountAsync()
        {
            if (_orderedItemsIds == null)
            {
                List<int> orderedProductIds = null;
                await CustomTaskScheduler.Schedule(() =>
                    {
                        var productSortingOrdered = GetOrderSortingBuilder(new BuiltInOrderProductSorting(OrderProductSorting.ProductAsOrderedAscending));
                        var loadedProductsCollection = LoadAllAvailableProductCollectionIfNecessary(productSortingOrdered);
                        orderedProductIds = GetOrderedProductsIds(loadedProductsCollection.Item1, productSortingOrdered).ToList();
                    }
                );

                if (OrderMode.IsQuickOrderModeEnabled)
                {
                    OrderItemCollectionFilterBuilder quickOrderReadOnlyOrdersFilterBuilder = new OrderItemCollectionFilterBuilder();
                    quickOrderReadOnlyOrdersFilterBuilder.FilerOnlyOrdered(); // pro rychlou objednávku filtrovat uz objednane produkty produkty
                    // Only one entry is sent, so only result index 0 exists. In quick mode the
                    // count is therefore the length of that converted list, not the number of raw
                    // product ids.
                    var barCodesAndVendorCodes = await PrepareProductIdsForQuickOrderAsync(new List<(List<OrderProductsKey>, OrderItemCollectionFilterBuilder?)>
                        {
                            (orderedProductIds.Select(x => new OrderProductsKey(x)).ToList(), quickOrderReadOnlyOrdersFilterBuilder),
                        }
                    );

                    _orderedItemsIds = barCodesAndVendorCodes[0];
                }
                else
                {
                    // In standard mode each ordered product id counts once, stored as a string so
                    // both modes share the same list type.
                    _orderedItemsIds = orderedProductIds
                        .Select(x => x.ToString())
                        .ToList();
                }
            }

            return _orderedItemsIds.Count;
        }

        /// <summary>
        /// Builds the template (source) presenter over products from the active filter or from
        /// _sourceOrder, sorted by _productSorting. A previous presenter is unhooked and disposed
        /// first, just as in GetAllOrderedProductsAsync.
        /// </summary>
        public async Task<OrderProductListPresenter> GetSourceProductsAsync()
        {
            ProductCollectionFilterBuilder filterBuilder;
            if (_sourceProducts != null)
            {
                _sourceProducts.OrderedProductsChanged -= HandleOrderProductListPresenterOrderedProductsChanged;
                _sourceProducts.Dispose();
            }

            _sourceProducts = null;
            // Must run before _isAnyFilterActive and _sourceFilterBuilder are read below.
            await InitProductFiltersIfNecessary();
            List<OrderProductsKey>? sourceProductIdsMatchesFilter = null;
            // Holds the configuration flag for allowing filtering only in all products. When it is
            // true, the user's filter builder is not used here and the type and validation
            // narrowing below is skipped.
            bool filteringDisabled = await GetAllowFilteringOnlyOnAllProductsAsync();
            // The user's filter builder is used only when the flag is false and some filter is
            // active. Otherwise a new builder limited to the products of _sourceOrder is built.
            if (!filteringDisabled && _isAnyFilterActive)
            {
                filterBuilder = _sourceFilterBuilder;
            }
            else
            {
                // This fallback builder still applies the fulltext search. Example: with the flag
                // true and _fulltextSearch set to "abc", the list holds the source order's
                // products that match "abc", even if other user filters are active.
                filterBuilder = new ProductCollectionFilterBuilder();
                filterBuilder.FilterProductsFromOrder(_sourceOrder);
                if (!string.IsNullOrEmpty(_fulltextSearch))
                {
                    filterBuilder.FilterProductsUsingFulltext(_fulltextSearch!);
                }
            }

            Tuple<OrderProductCollection, List<int>>? loadedProductsCollection = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    loadedProductsCollection = LoadProductCollectionIfNecessary(filterBuilder, _productSorting);
                    if (!filteringDisabled)
                    {
                        // Filter muze vracet jen zobrazene typy nebo validity ale ne primo objednane produkty, ty je potreba vst ziskat vsechny a pak vyfiltrovat
                        if (_filterOrderItemType != null || _filterValidationResultType.HasValue)
                        {
                            // Type and validation filters cannot be put into the product filter,
                            // so the ordered ids are fetched in the current sorting and narrowed
                            // in memory. When neither filter is set, sourceProductIdsMatchesFilter
                            // stays null.
                            var orderedProductIds = GetOrderedProductsIds(loadedProductsCollection.Item1, _productSorting);
                            sourceProductIdsMatchesFilter = GetOrderedProductsIdMatchesTypeAndValidationFilters(orderedProductIds);
                        }
                    }
                }
            );

            if (OrderMode.IsQuickOrderModeEnabled)
            {
                OrderItemCollectionFilterBuilder quickOrderReadOnlyOrdersFilterBuilder = new OrderItemCollectionFilterBuilder();
                quickOrderReadOnlyOrdersFilterBuilder.FilerOnlyOrdered(); // pro rychlou objednávku filtrovat uz objednane produkty produkty
                // When no type or validation filter applied, the second entry carries a null list;
                // the null-forgiving operator only silences the compiler. As in
                // GetAllOrderedProductsAsync, index 0 is read as vendor codes and index 1 as
                // barcodes.
                var barCodesAndVendorCodes = await PrepareProductIdsForQuickOrderAsync(new List<(List<OrderProductsKey>, OrderItemCollectionFilterBuilder?)>
                    {
                        (loadedProductsCollection.Item2.Select(x => new OrderProductsKey(x)).ToList(), null),
                        (sourceProductIdsMatchesFilter!, quickOrderReadOnlyOrdersFilterBuilder),
                    }
                );

                var vendorCodes = barCodesAndVendorCodes[0];
                var barCodes = barCodesAndVendorCodes![1];

                // _isAnyFilterActive is passed as it is, including the case where the flag above
                // stopped the user filter from being used.
                _sourceProducts = new QuickOrderProductListPresenter(loadedProductsCollection.Item1, this, _isAnyFilterActive, barCodes,
                    vendorCodes,  OrderProductListPresenterType.Template);
            }
            else
            {
                // The matching-id list is null unless the type or validation narrowing ran. Every
                // loaded id is passed as a string.
                _sourceProducts = new StandardOrderProductListPresenter(loadedProductsCollection.Item1, this,
                    _isAnyFilterActive, sourceProductIdsMatchesFilter?.Select(x => x.ProductInternalId.ToString()).ToList(),
                    loadedProductsCollection.Item2.Select(x => x.ToString()).ToList(), OrderProductListPresenterType.Template);
            }

            // The handler is attached once here for both branches, whereas
            // GetAllOrderedProductsAsync attaches it inside each branch.
            _sourceProducts.OrderedProductsChanged += HandleOrderProductListPresenterOrderedProductsChanged;

            return _sourceProducts;
        }

        /// <summary>
        /// Set filter and sorting for owned available or source product list. Sorting is applied on all product, custom sorting is applied on source products
        /// </summary>
        /// <param name="orderProductSorting">Instance of IOrderProductBuiltInSorting or CustomOrderProductSorting used for sorting</param>
        public void SetProductSorting(IOrderProductSorting orderProductSorting)
        {
            // The stored sorting is read the next time the source list and the order items are
            // loaded. The ordered list in GetAllOrderedProductsAsync always uses its own fixed
            // sorting and ignores this one.
            _productSorting = GetOrderSortingBuilder(orderProductSorting);
            RaiseProductsChangedEvents();
        }

        /// <summary>
        /// Set filter and sorting for owned available or source product list 
        /// </summary>
        /// <param name="fulltextSearch">Fulltext search used if necessary</param>
        /// <param name="orderProductsFilters">List of filters which should be applied</param>
        public async Task SetProductFilterAsync(string? fulltextSearch,
            IEnumerable<OrderProductFilterBase>? orderProductsFilters)
        {
            await SetProductFilterInternalAsync(fulltextSearch, orderProductsFilters, true);
        }

        /// <summary>
        /// Return all order rows with information about product, quantity, price and possible validation failures that can be resolved before order confirmation
        /// </summary>
        /// <returns>Presenter for OrderValidationResult</returns>
        public async Task<CollectionPresenter<OrderValidationResult<OrderValidationFailure>>>
            GetFailedValidationsAsync()
        {
            // Three paths follow. If automatic validation is off, a synchronous server validation
            // runs into a temporary OrderValidation and the old one is put back. If timeout
            // notification is configured, the validation runs asynchronously with five-second
            // checks and a Wait/Cancel dialog. Otherwise earlier results are reused, or validation
            // runs directly.
            _blOrderDraft.BreakEditing();
            List<OrderValidationResult<OrderValidationFailure>> allResults;
            if (!_blOrderDraft.OrderValidation.AutomaticValidationEnabled)
            {
                var lastOrderValidation = _blOrderDraft.OrderValidation;

                // The temporary validation object receives this run's results, so the draft's
                // stored validation state is not overwritten. The saved object is restored once
                // the failures have been copied into allResults.
                _blOrderDraft.OrderValidation = new OrderValidation(false);
                _blOrderDraft.ValidateOrderOnServerSide(true, true);
                allResults = _blOrderDraft.OrderValidation.GetAllValidationResultForType<OrderValidationFailure>()
                    .ToList();

                _blOrderDraft.OrderValidation = lastOrderValidation;
            }
            else
            {
                if (await Configuration.NotifyOrderValidationTimeoutAsync())
                {
                    // This token is cancelled only when the user chooses Cancel in the dialog
                    // below.
                    var cancellationTokenSource = new CancellationTokenSource();
                    var task =
                        _blOrderDraft.ValidateOrderOnServerSideAsync(true, false, cancellationTokenSource.Token);
                    // Each pass waits up to five seconds. Example: a validation that takes 12 s
                    // loses the first five-second delay, the dialog appears, the user picks Wait,
                    // a notice is shown and the loop runs again. If the task finishes while a
                    // dialog is open, the IsCompleted check on the next pass catches it.
                    while (true)
                    {
                        // Checked before starting a new delay, so a task that finished during the
                        // dialogs is applied at once without another five-second wait.
                        if (task.IsCompleted)
                        {
                            // The task is already complete here, so Result does not wait. The
                            // server results are stored first, and then the draft check runs on
                            // the invalid rows.
                            _blOrderDraft.UpdateOrderValidation(task.Result);
                            _blOrderDraft.RunDraftValidationForInvalidRows();
                            allResults = _blOrderDraft.OrderValidation.GetAllValidationResultForType<OrderValidationFailure>()
                                .ToList();

                            break;
                        }

                        var idleTask = Task.Delay(TimeSpan.FromSeconds(5));

                        var completedTask = await Task.WhenAny(task, idleTask);

                        if (completedTask == task)
                        {
                            _blOrderDraft.UpdateOrderValidation(task.Result);
                            _blOrderDraft.RunDraftValidationForInvalidRows();
                            allResults = _blOrderDraft.OrderValidation.GetAllValidationResultForType<OrderValidationFailure>()
                                .ToList();
                            break;
                        }

                        // The dialog result is the index of the chosen button: 0 for Wait, 1 for
                        // Cancel. Any other value matches no case, so the loop simply goes round
                        // again.
                        var result = await Dialog.ShowAsync("Order validation",
                            $"Checking of order takes longer than expected. You can wait or cancel order validation. If you cancel order validation some warning can be missed.",
                            new[] {"Wait", "Cancel"});

                        switch (result)
                        {
                            case 0:
                                await Dialog.ShowAsync(
                                    "Order validation",
                                    $"Please wait while order validation is processed.",
                                    new[] { "OK" });
                                break;
                            case 1:
                                // After cancelling, the task is awaited so it ends before failures
                                // are read, and a TaskCanceledException is swallowed.
                                // UpdateOrderValidation is not called on this path, so the
                                // failures come from whatever OrderValidation already held.
                                cancellationTokenSource.Cancel();
                                try
                                {
                                    await task;
                                }
                                catch (TaskCanceledException)
                                {
                                }
                                finally
                                {
                                    allResults = _blOrderDraft.OrderValidation.GetAllValidationResultForType<OrderValidationFailure>()
                                                    .ToList();
                                }

                                // Returns straight from the loop, so the final return at the end
                                // of the method is not reached on the cancel path.
                                return new CollectionPresenter<OrderValidationResult<OrderValidationFailure>>(allResults);
                        }
                    }
                }
                else
                {
                    // Server validation is repeated only when the last finished one is more than
                    // one minute old, measured with DateTime.Now. Example: finished 30 s ago, the
                    // stored results are reused; finished 90 s ago, validation runs again. The
                    // awaited result is not passed to UpdateOrderValidation here.
                    if (await Configuration.StoreOrderLastTimeCheckCompletedAsync())
                    {
                        if (DateTime.Now.Subtract(_blOrderDraft.OrderValidation.LastFinishedOrderValidation)
                            .TotalMinutes > 1)
                        {
                            await _blOrderDraft.ValidateOrderOnServerSideAsync(true, false,
                                new CancellationTokenSource().Token);
                        }


                        allResults = _blOrderDraft.OrderValidation.GetAllValidationResultForType<OrderValidationFailure>()
                            .ToList();
                    }
                    else
                    {
                        // Reading task.Result makes this path wait synchronously for the
                        // validation to finish before the results are applied and the invalid rows
                        // are checked.
                        var task =
                            _blOrderDraft.ValidateOrderOnServerSideAsync(true, false, new CancellationTokenSource().Token);
                        _blOrderDraft.UpdateOrderValidation(task.Result);
                        _blOrderDraft.RunDraftValidationForInvalidRows();
                        allResults = _blOrderDraft.OrderValidation.GetAllValidationResultForType<OrderValidationFailure>()
                            .ToList();
                    }
                }
            }

            return new CollectionPresenter<OrderValidationResult<OrderValidationFailure>>(allResults);
        }


        /// <summary>
        /// Return all orders rows with information about product, quantity, price and possible validation failures that can occur before trying to save order as draft
        /// </summary>
        /// <returns>Presenter for OrderValidationResult</returns>
        public async Task<CollectionPresenter<OrderValidationResult<OrderSaveAsDraftValidationFailure>>>
            GetFailedValidationBeforeSaveAsDraftAsync()
        {
            // No new validation runs here. The method only reads the save-as-draft failures
            // already in OrderValidation, and with no await inside it completes synchronously.
            _blOrderDraft.BreakEditing();
            var allResults = _blOrderDraft.OrderValidation
                .GetAllValidationResultForType<OrderSaveAsDraftValidationFailure>().ToList();

            return new CollectionPresenter<OrderValidationResult<OrderSaveAsDraftValidationFailure>>(allResults);
        }

        /// <summary>
        /// Waits for pending barcode operations and then for internal pricing, so that validation
        /// starts only after both have finished. The pricing wait throws after 60 seconds, in which
        /// case no validation runs.
        /// </summary>
        public async Task<CollectionPresenter<OrderValidationResult<OrderValidationFailure>>>
            GetFailedValidationBeforeFinalizeDocumentAsync()
        {
            await WaitForAllBarcodeOperationFinishedAsync();
            await WaitForInternalPricingFinishedAsync();
            return await GetFailedValidationsAsync();
        }

        /// <summary>
        /// Return all order rows with information about product, quantity, price and possible validation failures that can occur before generating final PDF file for order
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<OrderValidationResult<OrderFinalizedDocumentValidationFailure>>>
       GetFailedValidationForFinalizedDocumentAsync()
        {
            // Same three paths as GetFailedValidationsAsync, but it reads final-document failures.
            // On the manual path every order row is also checked for the final document.
            _blOrderDraft.BreakEditing();
            List<OrderValidationResult<OrderFinalizedDocumentValidationFailure>> allResults;
            if (!_blOrderDraft.OrderValidation.AutomaticValidationEnabled)
            {
                var lastOrderValidation = _blOrderDraft.OrderValidation;
                // try/finally puts the saved OrderValidation back even if server or row validation
                // throws.
                try
                {
                    _blOrderDraft.OrderValidation = new OrderValidation(false);
                    _blOrderDraft.ValidateOrderOnServerSide(true, true);

                    // The final-document row check runs on each row in OrderItems after the server
                    // validation.
                    foreach (var orderRow in _blOrderDraft.OrderItems)
                    {
                        _blOrderDraft.ValidateOrderDraftRowBeforeSaveAsFinalDocument(orderRow);
                    }
                    // Read inside the try, before the finally restores the old object, so the list
                    // holds the results of this temporary validation.
                    allResults = _blOrderDraft.OrderValidation.GetAllValidationResultForType<OrderFinalizedDocumentValidationFailure>();
                }
                finally
                {
                    _blOrderDraft.OrderValidation = lastOrderValidation;
                }
            }
            else
            {
                if (await Configuration.NotifyOrderValidationTimeoutAsync())
                {
                    var cancellationTokenSource = new CancellationTokenSource();
                    var task = _blOrderDraft.ValidateOrderOnServerSideAsync(true, false, cancellationTokenSource.Token);

                    // Same five-second wait loop and Wait/Cancel dialog as in
                    // GetFailedValidationsAsync, typed for final-document failures.
                    while (true)
                    {
                        if (task.IsCompleted)
                        {
                            _blOrderDraft.UpdateOrderValidation(task.Result);
                            _blOrderDraft.RunDraftValidationForInvalidRows();
                            allResults = _blOrderDraft.OrderValidation.GetAllValidationResultForType<OrderFinalizedDocumentValidationFailure>();

                            break;
                        }

                        var idleTask = Task.Delay(TimeSpan.FromSeconds(5));

                        var completedTask = await Task.WhenAny(task, idleTask);

                        if (completedTask == task)
                        {
                            _blOrderDraft.UpdateOrderValidation(task.Result);
                            _blOrderDraft.RunDraftValidationForInvalidRows();
                            allResults = _blOrderDraft.OrderValidation
                                .GetAllValidationResultForType<OrderFinalizedDocumentValidationFailure>();
                            break;
                        }

                        var result = await Dialog.ShowAsync("Order validation",
                            $"Checking of order takes longer than expected. You can wait or cancel order validation. If you cancel order validation some warning can be missed.",
                            new[] { "Wait", "Cancel" });

                        switch (result)
                        {
                            case 0:
                                await Dialog.ShowAsync(
                                    "Order validation",
                                    $"Please wait while order validation is processed.",
                                    new[] { "OK" });
                                break;
                            case 1:
                                // On cancel, the task is awaited and a TaskCanceledException is
                                // swallowed; failures are then read without UpdateOrderValidation
                                // having been called.
                                cancellationTokenSource.Cancel();
                                try
                                {
                                    await task;
                                }
                                catch (TaskCanceledException)
                                {
                                }
                                finally
                                {
                                    allResults = _blOrderDraft.OrderValidation.GetAllValidationResultForType<OrderFinalizedDocumentValidationFailure>();
                                }
                                return new CollectionPresenter<OrderValidationResult<OrderFinalizedDocumentValidationFailure>>(allResults);
                        }
                    }
                }
                else
                {
                    // Same one-minute reuse rule as in GetFailedValidationsAsync.
                    if (await Configuration.StoreOrderLastTimeCheckCompletedAsync())
                    {
                        if (DateTime.Now.Subtract(_blOrderDraft.OrderValidation.LastFinishedOrderValidation).TotalMinutes >
                            1)
                        {
                            await _blOrderDraft.ValidateOrderOnServerSideAsync(true, false,
                                new CancellationTokenSource().Token);
                        }

                        allResults = _blOrderDraft.OrderValidation
                            .GetAllValidationResultForType<OrderFinalizedDocumentValidationFailure>();
                    }
                    else
                    {

                        // Result waits synchronously for the validation before it is applied.
                        var task = _blOrderDraft.ValidateOrderOnServerSideAsync(true, false, new CancellationTokenSource().Token);
                        _blOrderDraft.UpdateOrderValidation(task.Result);
                        _blOrderDraft.RunDraftValidationForInvalidRows();
                        allResults = _blOrderDraft.OrderValidation
                            .GetAllValidationResultForType<OrderFinalizedDocumentValidationFailure>();
                    }
                }
            }

            return new CollectionPresenter<OrderValidationResult<OrderFinalizedDocumentValidationFailure>>(allResults);
        }


        /// <summary>
		/// Check if order filtering to only show products matching ordered type or arrangement validity is allowed
        /// </summary>
        /// <returns>>Returns true if the filtering is enabled.</returns>
        public async Task<bool> GetAllowFilteringOnlyOnAllProductsAsync()
        {
            // The configuration value is returned unchanged. GetSourceProductsAsync treats true as
            // "ignore the user filter and the type and validation narrowing on the source list".
            var filteringOnlyAllProductsEnabled =
                await Configuration.GetAllowFilteringOnlyInAllProductsAsync();

            return filteringOnlyAllProductsEnabled;
        }

        public async Task<ExcelImportResult> GetImportOrderResultsAsync(IFile file, IRapidOrderTakingMessageFormatter rapidOrderTakingMessageFormatter)
        {
            // The work is passed to _rapidOrderTaking together with this draft, so the helper can
            // read the current order while it checks the file.
            return await _rapidOrderTaking.GetImportExcelResultsAsync(file, this, rapidOrderTakingMessageFormatter);
        }

        public async Task ApplyImportOrderResultsAsync(ExcelValidImportResult excelImportResult)
        {
            // Applying the import is also passed on with this draft, which the helper receives as
            // the draft to change.
            await _rapidOrderTaking.ApplyImportExcelResultsAsync(this, excelImportResult);
        }

        public async Task<IFile> GetImportTemplateAsync()
        {
            return await _rapidOrderTaking.GetImportExcelTemplateAsync();
        }

        public async Task<IFile> SaveOrderUploadResultsAsync(ExcelValidImportResult results, IRapidOrderTakingMessageFormatter rapidOrderTakingMessageFormatter)
        {
            return await _rapidOrderTaking.SaveExcelImportResult(results, rapidOrderTakingMessageFormatter);
        }

        /// <summary>
        /// Wrappers are reused across calls, keyed by OrderItemInternalId, so the same row always
        /// yields the same EditableOrderItem instance until Dispose.
        /// </summary>
        public async Task<CollectionPresenter<EditableOrderItem>> GetOrderItemsAsync(string? searchText = null)
        {
            var blOrderItems = new List<EditableOrderItem>();

            var orderItemCollectionFilter = new OrderItemCollectionFilterBuilder();

            // A null, empty or whitespace-only search text adds no fulltext filter, so every
            // qualifying row is returned.
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                orderItemCollectionFilter.FilterOrderProductsUsingFulltext(searchText);
            }

            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        var blOrderItemsCollection = _orderDraft.OrderItems;
                        if (blOrderItemsCollection != null)
                        {
                            // Loads the shared OrderItems collection with this filter and the
                            // current _productSorting. Any earlier load on the same collection,
                            // such as the one in HasAnyOrderedItemsAsync, is replaced.
                            blOrderItemsCollection.LoadItems(orderItemCollectionFilter, _productSorting);

                            foreach (var blOrderItem in blOrderItemsCollection)
                            {
                                // A row is shown if its quantity is positive, or, regardless of
                                // quantity, if its quantity-change status is Rejected.
                                if (blOrderItem.Quantity > 0 ||
                                    blOrderItem.GetOrderRowQtyChangeStatus() == BusinessLayer.Documents.Orders.OrderRowQtyChangeStatus.Rejected)
                                    // Prepsanou objednavku mohou mit nektere radky nastaveny na stav RemovedForZero, ale ne removovany, ty je potreba zobrazit
                                {
                                    if (_actualOrderItems.ContainsKey(blOrderItem.OrderItemInternalId))
                                    {
                                        blOrderItems.Add(_actualOrderItems[blOrderItem.OrderItemInternalId]);
                                    }
                                    else
                                    {
                                        // A new wrapper is registered both in _orderItemsToDispose
                                        // for cleanup and in _actualOrderItems for reuse on later
                                        // calls.
                                        var orderItem =
                                            EditableOrderItem.Create(blOrderItem, this, GetEditableOrderDraftConfiguration());
                                        blOrderItems.Add(orderItem);
                                        _orderItemsToDispose.Add(orderItem);
                                        _actualOrderItems.Add(orderItem.OrderItemInternalId, orderItem);
                                    }
                                }
                            }
                        }
                    }
            );

            // The presenter gets the list built in this call; rows added or removed later appear
            // only after a new call.
            return new CollectionPresenter<EditableOrderItem>(blOrderItems);
        }

        /// <summary>
        /// Returns null when the draft has no commitment. Otherwise a new wrapper is created on
        /// every call, with RefreshAutomaticValidationIfNeeded passed in as its callback.
        /// </summary>
        public async Task<EditableCommitment?> GetCommitmentAsync()
        {
            EditableCommitment? commitment = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_orderDraft.Commitment != null)
                    {
                        commitment = EditableCommitment.Create(_orderDraft.Commitment,
                            new SalesTeam(_orderDraft.SalesTeam),
                            new Customer(_orderDraft.Customer),
                            RefreshAutomaticValidationIfNeeded);
                    }
                }
            );

            return commitment;
        }

        /// <summary>
        /// Gets Order Budget spendings
        /// </summary>
        /// <returns>Budget spendings presenter</returns>
        public Task<BudgetSpendingCollectionPresenter> GetBudgetSpendingsAsync()
        {
            // The parameterless overload always passes true to the other overload.
            return GetBudgetSpendingsAsync(true);
        }

        public async Task<bool> HasAnyOrderedItemsAsync()
        {
            bool countGreaterZero = false;

            await CustomTaskScheduler.Schedule(() =>
                {
                    // The ordered-only filter is loaded into the same OrderItems collection that
                    // GetOrderItemsAsync uses. After this call, that collection holds only ordered
                    // items until it is loaded again.
                    var orderItemFilterBuilder = new OrderItemCollectionFilterBuilder();
                    orderItemFilterBuilder.FilerOnlyOrdered();
                    _orderDraft.OrderItems.LoadItems(orderItemFilterBuilder);

                    countGreaterZero = _orderDraft.OrderItems.Count > 0;
                }
            );

            return countGreaterZero;
        }

        /// <summary>
        /// The TaskCompletionSource is stored before pricing starts, so completion can be signalled
        /// through the field. The scheduled work then blocks on Task.Result until something sets
        /// it, and clears the field afterwards so later signals find null. ClearCache runs first,
        /// before any pricing.
        /// </summary>
        public async Task<ExternalPricingResult> StartExternalPricingAsync()
        {
            ExternalPricingResult result = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    ClearCache();
                    _getExternalPricingResultTask = new TaskCompletionSource<ExternalPricingResult>();
                    _orderDraft.StartExternalPricing();
                    result = _getExternalPricingResultTask.Task.Result;
                    _getExternalPricingResultTask = null;
                }
            );

            return result;
        }

        public void CancelExternalPricing()
        {
            // Passed straight to the business-layer draft. A StartExternalPricingAsync call that
            // is still waiting returns only when its completion source is set.
            _orderDraft.CancelExternalPricing();
        }

        public bool IsExternalPricingAvailable()
        {
            var state = _orderDraft.CheckExternalPricingState();
            // Only the DLL error and functionality-unavailable states count as unavailable. Every other
            // state, other errors included, reports true.
            return state != BusinessLayer.Documents.Orders.ExternalPricingState.ErrorDll && state != BusinessLayer.Documents.Orders.ExternalPricingState.FunctionalityUnavailable;
        }

        /// <summary>
        /// Under _syncKey, a single completion source is created, and only while pricing is
        /// running, so concurrent waiters share it. If pricing is not running, the method returns
        /// at once. Otherwise it waits up to 60000 ms (60 s) and throws if the source has not
        /// completed by then.
        /// </summary>
        public async Task WaitForInternalPricingFinishedAsync()
        {
            TaskCompletionSource<bool> waitForFinishTask = null;
            lock (_syncKey)
            {
                if (_orderDraft.IsPricingRunning)
                {
                    if (_waitForInternalPricingFinishedTaskCompletionSource == null)
                    {
                        _waitForInternalPricingFinishedTaskCompletionSource = new TaskCompletionSource<bool>();
                    }

                    waitForFinishTask = _waitForInternalPricingFinishedTaskCompletionSource;
                }
            }

            if (waitForFinishTask != null)
            {
                var waitTimeMs = 60000;
                var waitTask = waitForFinishTask.Task;
                // WhenAny does not throw for a faulted or cancelled task; both count as
                // IsCompleted, so only a timeout leads to the exception below.
                await Task.WhenAny(waitTask, Task.Delay(waitTimeMs));
                if (!waitTask.IsCompleted)
                {
                    throw new Exception($"Al {nameof(WaitForInternalPricingFinishedAsync)} is not completed.");
                }
            }
        }

        public void Dispose()
        {
            // Each presenter is unhooked before it is disposed, so the draft's handler is not
            // called during or after disposal.
            if (_availableProducts != null)
            {
                _availableProducts.OrderedProductsChanged -= HandleOrderProductListPresenterOrderedProductsChanged;
                _availableProducts.Dispose();
            }

            _orderedProducts?.Dispose();
            if (_sourceProducts != null)
            {
                _sourceProducts.OrderedProductsChanged -= HandleOrderProductListPresenterOrderedProductsChanged;
                _sourceProducts.Dispose();
            }

            // Teardown continues with the pricing events, then the item wrappers and caches, then
            // the draft's own events and the barcode scanner.
            UnHookPricingEvents();

            // Wrappers created by GetOrderItemsAsync sit in both _actualOrderItems and
            // _orderItemsToDispose, and both collections are disposed and cleared here.
            foreach (var actualOrderItemKeyValue in _actualOrderItems)
            {
                actualOrderItemKeyValue.Value.Dispose();
            }

            _actualOrderItems.Clear();
            foreach (var orderItem in _orderItemsToDispose)
            {
                orderItem.Dispose();
            }

            _orderItemsToDispose.Clear();
            _orderProductsCache.Dispose();

            if (_editableFieldsPresenter != null)
            {
                _editableFieldsPresenter.FieldsSaved -= HandleEditableFieldsPresenterOnFieldsSaved;
            }

            _manuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache.Clear();

            // Detaching these handlers stops the business-layer draft from calling back into this
            // object after disposal.
            _orderDraft.PaymentTermRefreshNeeded -= BlOrderDraftOnPaymentTermChanged;
            _orderDraft.ItemChanged -= HandleOnOrderDraftOnItemChanged;
            _orderDraft.ItemAdded -= HandleOnOrderDraftOnItemAdded;
            OrderBarcodeScanner.Dispose();
            FreeUpOrderDraftCreatedAction();

            // References are dropped so the objects they point to are no longer held by this
            // draft.
            _revertChangesDraft = null;
            _saveFinalOrderExecuted = null;
            _saveOrderDraftExecuted = null;
            _allAvailableProductCollection = null;
        }

        public async Task<OrderSignatureMandatoriness> GetSignatureMandatorinessAsync()
        {
            OrderSignatureMandatoriness result = OrderSignatureMandatoriness.Optional;
            // The business-layer value is cast straight to the application-layer enum; Optional is
            // only the initial value before the scheduled work assigns it.
            await CustomTaskScheduler.Schedule(() => { result = (OrderSignatureMandatoriness)_orderDraft.SignatureMandatoriness; });
            return result;
        }

        public ManualDiscountBulkUpdateOrderProducts CreateManualDiscountBulkUpdateOrderProducts(IEnumerable<OrderProduct> orderProducts)
        {
            return new ManualDiscountBulkUpdateOrderProducts(orderProducts);
        }

        public async Task<CollectionPresenter<Contact>?> GetAvailableContactsAsync(string? searchString = null)
        {
            CollectionPresenter<Contact>? result = null;
            // Result may be null, as the return type allows; callers must check for it.
            await CustomTaskScheduler.Schedule(() => { result = GetAvailableContacts(searchString); });
            return result;
        }

        public async Task<OrderMailNotificationRecipient> AddOrderMailNotificationRecipientAsync(Contact contact)
        {
            // The recipient collection is initialized first, and the business-layer list is loaded
            // only if it is not already loaded, before the new recipient is added.
            await InitRecipientCollectionIfNeededAsync();
            OrderMailNotificationRecipient result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (!BlOrder.OrderMailNotificationRecipients.IsLoaded)
                {
                    BlOrder.OrderMailNotificationRecipients.LoadItems();
                }

                result = new OrderMailNotificationRecipient(
                    BlOrder.OrderMailNotificationRecipients.AddOrderMailNotificationRecipient(contact.BlContact));
            });

            // New recipients go to index 0, so the newest appears first, and the added event fires
            // after the insert.
            Recipients.Insert(0, result);
            OnOrderMailNotificationRecipientAdded(result);
            return result;
        }

        public async Task<OrderMailNotificationRecipient> AddOrderMailNotificationRecipientAsync(string email)
        {
            OrderMailNotificationRecipient result = null;
            await InitRecipientCollectionIfNeededAsync();
            // AvailableContacts is filled on first use and cached; later calls match against that
            // same list.
            if (AvailableContacts == null)
            {
                var contacts = await GetAvailableContactsAsync();
                AvailableContacts = new List<Contact>(contacts);
            }

            var contact = AvailableContacts.FirstOrDefault(x => x.Email.Equals(email));
            if (contact != null)
            {
                // A known contact goes through the contact overload, which inserts the recipient
                // and raises the event itself, so neither happens twice here.
                var recipient = await AddOrderMailNotificationRecipientAsync(contact);
                result = recipient;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    if (!BlOrder.OrderMailNotificationRecipients.IsLoaded)
                    {
                        BlOrder.OrderMailNotificationRecipients.LoadItems();
                    }

                    result = new OrderMailNotificationRecipient(
                        BlOrder.OrderMailNotificationRecipients.AddOrderMailNotificationRecipient(email));
                });
                Recipients.Insert(0, result);
                OnOrderMailNotificationRecipientAdded(result);
            }

            return result;
        }

        public async Task RemoveOrderMailNotificationRecipientAsync(OrderMailNotificationRecipient recipient)
        {
            await InitRecipientCollectionIfNeededAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (!BlOrder.OrderMailNotificationRecipients.IsLoaded)
                {
                    BlOrder.OrderMailNotificationRecipients.LoadItems();
                }

                BlOrder.OrderMailNotificationRecipients.RemoveOrderMailNotificationRecipient(
                    recipient.BlOrderMailNotificationRecipient);
            });

            // The index is taken before removal so the event can report the former position. For a
            // recipient not in the list, IndexOf gives -1 and Remove changes nothing.
            var index = Recipients.IndexOf(recipient);
            Recipients.Remove(recipient);
            OnOrderMailNotificationRecipientRemoved(recipient, index);
        }

        /// <summary>
        /// Gets the Presenter for handling campaign application to the order.
        /// </summary>
        /// <returns>Campaign presenter to handle campaign applies</returns>
        public async Task<CampaignPresenter> GetCampaignsPresenterAsync()
        {
            // Without permission, an InvalidOperationException with no message is thrown.
            // Otherwise a new presenter bound to this draft is created on each call.
            bool hasPermissionToViewCampaigns = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewCampaignsAsync();
            if (!hasPermissionToViewCampaigns)
            {
                throw new InvalidOperationException();
            }

            return new CampaignPresenter(this);
        }

        public async Task<bool> GetOrderValuesExceedMaxDigitsCountAsync()
        {
            // Starts as true, and the scheduled work always overwrites it.
            bool result = true;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    // Integer-digit limits: 13 for TotalValue, 10 for TotalVolume and GrossWeight,
                    // with null counted as 0. Example: a TotalValue of 12345678901234.5 has 14
                    // integer digits, which is more than 13, so the result is true. The per-item
                    // business-layer check runs only when all totals fit.
                    bool isOverMax = IsValueExceedMaxDigitsCount(TotalValue, 13) ||
                                     IsValueExceedMaxDigitsCount(TotalVolume ?? 0, 10) ||
                                     IsValueExceedMaxDigitsCount(GrossWeight ?? 0, 10);

                    result = isOverMax;
                    if (!result)
                    {
                        result = _orderDraft.GetAnyOrderItemValueExceedsMaxDigitsCount();
                    }
                });

            return result;
        }

        /// <summary>
        /// Only the digits before the decimal point count, so 12345.678 has 5.
        /// </summary>
        private static bool IsValueExceedMaxDigitsCount(decimal value, int maxDigitsCount)
        {
            // Abs drops the sign and Truncate drops the fraction, leaving a decimal with no scale;
            // invariant culture keeps the text independent of locale. Example: -9999999999.99 with
            // a limit of 10 becomes "9999999999", which is 10 characters, so the limit is not
            // exceeded.
            return Math.Truncate(Math.Abs(value)).ToString(System.Globalization.CultureInfo.InvariantCulture).Length > maxDigitsCount;
        }
    }
}
