/*
 * Private helpers of the editable order draft: comparing a new validation result with the stored
 * one, working out which ordered product keys pass the item-type and validation filters, loading
 * and caching product collections, tracking ordered item identifiers, and checking budgets for
 * overspending. Most helpers read or write state shared with the other parts of the class, such as
 * _orderDraft, the filter fields that SetProductFilter sets, _orderedItemsIds,
 * _allAvailableProductCollection and _failedValidations. The budget routines call the small Check
 * helpers at the end of the file. They add OverspentBudgetOnCommitment or
 * OverspentBudgetOnDiscounts entries as a Warning or an Error, depending on whether the budget
 * allows overspending.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Products;
using ValidationResultType = Ixritec.ApplicationLayer.Infrastructure.ValidationResultType;
using BudgetSpending = Ixritec.ApplicationLayer.Budgets.BudgetSpending;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Represents order that could be editable.
    /// </summary>
    public partial class EditableOrderDraft : Order, IDisposable
    {
        /// <summary>
        /// Returns true when the failed validations in orderValidationResult differ from those
        /// stored in _orderValidationResult. Different counts always mean a change. Equal counts of
        /// zero (including both results null) mean no change. Equal non-zero counts are compared
        /// entry by entry, and in quick order mode the error and warning counts of the items-failed
        /// entry are compared as well. For example, 2 stored failures against 3 new ones returns
        /// true.
        /// </summary>
        private bool FailedValidationsResultWasChanged(OrderValidation orderValidationResult)
        {
            bool result = false;

            int orderDraftFailedValidationsCount = 0;
            int orderValidationFailedValidationsCount = 0;

            // A null result counts as zero failures, so a first result with any failure reports a
            // change.
            if (_orderValidationResult != null)
                orderDraftFailedValidationsCount = _orderValidationResult.FailedValidations.Count();

            if (orderValidationResult != null)
                orderValidationFailedValidationsCount = orderValidationResult.FailedValidations.Count();

            // Equal counts above zero need a content comparison. Equal counts of zero match
            // neither this branch nor the else-if, so the method returns false.
            if (orderDraftFailedValidationsCount == orderValidationFailedValidationsCount && orderDraftFailedValidationsCount > 0)
            {
                if (_orderValidationResult != null && orderValidationResult != null)
                {
                    // Both sides are copied into new OrderValidationResult objects built from the
                    // same six fields, with the navigation action type mapped through
                    // GetCustomValidationNavigationActionType, so the two sets hold elements of
                    // one type and can be compared with ExceptWith.
                    var orderDraftValidations = new HashSet<OrderValidationResult<OrderValidationFailure>>();
                    var validationResult = new HashSet<OrderValidationResult<OrderValidationFailure>>();

                    foreach (var failedValidation in _orderValidationResult.FailedValidations)
                    {
                        orderDraftValidations.Add(new OrderValidationResult<OrderValidationFailure>(failedValidation.Type,
                            failedValidation.Identification, failedValidation.CustomValidationText,
                            failedValidation.CustomValidationId, failedValidation.Campaign,
                            GetCustomValidationNavigationActionType(failedValidation.CustomValidationNavigationActionType)));
                    }

                    foreach (var failedValidation in orderValidationResult.FailedValidations)
                    {
                        validationResult.Add(new OrderValidationResult<OrderValidationFailure>(failedValidation.Type,
                            failedValidation.Identification, failedValidation.CustomValidationText,
                            failedValidation.CustomValidationId, failedValidation.Campaign,
                            GetCustomValidationNavigationActionType(failedValidation.CustomValidationNavigationActionType)));
                    }

                    // The stored set keeps only the entries that have no equal entry in the new
                    // set. Because the counts matched, any entry left over means at least one
                    // failure changed.
                    orderDraftValidations.ExceptWith(validationResult);

                    if (orderDraftValidations.Count > 0)
                    {
                        result = true;
                    }

                    // Even when every entry matches, the items-failed entry can carry different
                    // per-item totals, so quick order mode compares them. This happens only when
                    // both results contain that entry as an OrderValidationItemsFailedResult.
                    if (OrderMode.IsQuickOrderModeEnabled && result == false)
                    {
                        if (_orderValidationResult.FailedValidations.FirstOrDefault(x => x.Identification.Equals(OrderValidationFailure.OneOrMoreOrderItemValidationsFailed)) is BusinessLayer.Documents.Orders.OrderValidationItemsFailedResult orderItemsFailedResult
                            && orderValidationResult.FailedValidations.FirstOrDefault(x => x.Identification.Equals(OrderValidationFailure.OneOrMoreOrderItemValidationsFailed)) is BusinessLayer.Documents.Orders.OrderValidationItemsFailedResult orderDraftItemsFailedResult)
                        {
                            // For example, stored errors 2 and warnings 1 against new errors 3 and
                            // warnings 1 gives true. Equal errors and warnings give false.
                            result = orderItemsFailedResult.ErrorCount != orderDraftItemsFailedResult.ErrorCount ||
                                     orderItemsFailedResult.WarningCount != orderDraftItemsFailedResult.WarningCount;
                        }
                    }
                }
            }
            else if (orderDraftFailedValidationsCount != orderValidationFailedValidationsCount)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns <see cref="EditableOrderDraftConfiguration" /> object that could customize this <see cref="EditableOrderDraft" />.
        /// </summary>
        private EditableOrderDraftConfiguration GetEditableOrderDraftConfiguration()
        {
            // Created lazily on first use with this draft as its owner. Every later call returns
            // the same instance.
            if (_editableOrderDraftConfiguration == null)
            {
                _editableOrderDraftConfiguration = new EditableOrderDraftConfiguration(this);
            }

            return _editableOrderDraftConfiguration;
        }

        /// <summary>
        /// Gets keys of ordered products that match the order item type and validation result filters.
        /// </summary>
        private List<OrderProductsKey> GetOrderedProductsIdMatchesTypeAndValidationFilters(HashSet<int> sourceOrderedProductsId = null)
        {
            // Keys pair a product internal id with an order item id, so a product ordered on two
            // items yields two keys. orderProducts collects matches of the item-type filter,
            // validationProducts collects matches of the validation filter, and the two are
            // combined at the end.
            HashSet<OrderProductsKey> orderProducts = new HashSet<OrderProductsKey>();
            HashSet<OrderProductsKey> validationProducts = new HashSet<OrderProductsKey>();

            // With no filters, each source product id becomes a key with a null order item id and
            // no items are loaded. With no filters and no source ids, execution continues past
            // this block, neither loop runs, and the result is an empty list.
            if (_filterOrderItemType == null && _filterValidationResultType == null && sourceOrderedProductsId != null)
            {
                foreach (var orderedProductId in sourceOrderedProductsId)
                {
                    orderProducts.Add(new OrderProductsKey(orderedProductId, null));
                }

                return orderProducts.ToList();
            }

            var editableOrderItemCollection = _orderDraft.OrderItems;

            // Items are loaded with an empty filter and _productSorting so that every order item
            // is enumerated below.
            editableOrderItemCollection.LoadItems(new OrderItemCollectionFilterBuilder(), _productSorting);

            if (_filterOrderItemType != null)
            {
                foreach (BusinessLayer.Documents.Orders.EditableOrderItem item in editableOrderItemCollection)
                {
                    // Only Standard items can match the item-type filter. Items of any other type
                    // are never included while that filter is set.
                    if (item.Type.Type.Equals(OrderItemTypeType.Standard))
                    {
                        if (((OrderStandardItemType)item.Type).Value.CodelistItemInternalId == _filterOrderItemType.BlCodelistItem.CodelistItemInternalId)
                        {
                            // A source set limits matches to its product ids. A null source
                            // accepts every matching item.
                            if (sourceOrderedProductsId != null)
                            {
                                if (sourceOrderedProductsId.Contains(item.Product.ProductInternalId))
                                {
                                    orderProducts.Add(new OrderProductsKey(item.Product.ProductInternalId, item.OrderItemInternalId));
                                }
                            }
                            else
                            {
                                orderProducts.Add(new OrderProductsKey(item.Product.ProductInternalId, item.OrderItemInternalId));
                            }
                        }
                    }
                }   
            }

            // The three branches differ only in which failures qualify an item: errors only,
            // warnings only, or any failed validation.
            if (_filterValidationResultType != null)
            {
                if (_filterValidationResultType.Value == ValidationResultFilterType.ErrorsOnly)
                {
                    foreach (BusinessLayer.Documents.Orders.EditableOrderItem item in editableOrderItemCollection)
                    {
                        // While pricing is running, no item is validated or added. With a
                        // validation filter set, the result is then empty, both alone and after
                        // the intersection below.
                        if (_orderDraft.IsPricingRunning == false)
                        {
                            if (item.Validate().FailedValidations.Any(x => x.Type == BusinessLayer.Infrastructure.ValidationResultType.Error))
                            {
                                if (sourceOrderedProductsId != null)
                                {
                                    if (sourceOrderedProductsId.Contains(item.Product.ProductInternalId))
                                    {
                                        validationProducts.Add(new OrderProductsKey(item.Product.ProductInternalId, item.OrderItemInternalId));
                                    }
                                }
                                else
                                {
                                    validationProducts.Add(new OrderProductsKey(item.Product.ProductInternalId, item.OrderItemInternalId));
                                }
                            }
                        }
                    }
                }
                else if (_filterValidationResultType.Value == ValidationResultFilterType.WarningsOnly)
                {
                    foreach (BusinessLayer.Documents.Orders.EditableOrderItem item in editableOrderItemCollection)
                    {
                        if (_orderDraft.IsPricingRunning == false)
                        {
                            if (item.Validate().FailedValidations.Any(x => x.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning))
                            {
                                if (sourceOrderedProductsId != null)
                                {
                                    if (sourceOrderedProductsId.Contains(item.Product.ProductInternalId))
                                    {
                                        validationProducts.Add(new OrderProductsKey(item.Product.ProductInternalId, item.OrderItemInternalId));
                                    }
                                }
                                else
                                {
                                    validationProducts.Add(new OrderProductsKey(item.Product.ProductInternalId, item.OrderItemInternalId));
                                }
                            }
                        }
                    }
                }
                else if (_filterValidationResultType.Value == ValidationResultFilterType.WarningsOrErrors)
                {
                    foreach (BusinessLayer.Documents.Orders.EditableOrderItem item in editableOrderItemCollection)
                    {
                        if (_orderDraft.IsPricingRunning == false)
                        {
                            if (item.Validate().FailedValidations.Any())
                            {
                                if (sourceOrderedProductsId != null)
                                {
                                    if (sourceOrderedProductsId.Contains(item.Product.ProductInternalId))
                                    {
                                        validationProducts.Add(new OrderProductsKey(item.Product.ProductInternalId, item.OrderItemInternalId));
                                    }
                                }
                                else
                                {
                                    validationProducts.Add(new OrderProductsKey(item.Product.ProductInternalId, item.OrderItemInternalId));
                                }
                            }
                        }
                    }
                }
            }

            // When no type filter is set, the validation matches alone are returned (an empty set
            // if no validation filter is set either). When both filters are set, only keys
            // matching both are kept. A type filter alone returns its matches unchanged. For
            // example, type matches {A, B} and error matches {B, C} give {B}.
            if (_filterOrderItemType == null)
            {
                orderProducts = validationProducts;
            }
            else if (_filterOrderItemType != null && _filterValidationResultType != null)
            {
                orderProducts.IntersectWith(validationProducts);
            }

            return orderProducts.ToList();
        }
        
        /// <summary>
        /// Completes the pending applicable manual discounts request when the discount collection is reset.
        /// </summary>
        /// <param name="sender"><see cref="ApplicableManualDiscountCollection" /> that triggers this event.</param>
        /// <param name="businessCollectionChangedArgs">Raised event arguments.</param>
        private async void HandleApplicableManualDiscountsOnBusinessCollectionChanged(object sender, BusinessCollectionChangedArgs businessCollectionChangedArgs)
        {
            // Only a Reset of the discount collection completes the request. Other collection
            // actions are ignored.
            if (businessCollectionChangedArgs.CollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Reset)
            {
                // Nothing is done unless a caller is waiting on _getApplicableManualDiscountsTask.
                if (_getApplicableManualDiscountsTask != null)
                {
                    // Each business-layer discount in the sender is converted by
                    // _applicableManualDiscountFactory, and the list is wrapped in a
                    // CollectionPresenter that completes the pending task.
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        List<ApplicableManualDiscount> applicableManualDiscounts = new List<ApplicableManualDiscount>();

                        foreach (BusinessLayer.Documents.Orders.ApplicableManualDiscount blApplicableManualDiscount in (sender as ApplicableManualDiscountCollection))
                        {
                            applicableManualDiscounts.Add(_applicableManualDiscountFactory.Create(blApplicableManualDiscount));
                        }

                        // TrySetResult leaves an already completed task unchanged and does not
                        // throw. The null-conditional covers the field being null when the
                        // scheduled work runs.
                        _getApplicableManualDiscountsTask?.TrySetResult(new CollectionPresenter<ApplicableManualDiscount>(applicableManualDiscounts));
                    });
                }
            }
        }

        private async Task<bool> CheckIfExistAnyProductListedAtCustomerAsync()
        {
            // The answer is computed once through CustomTaskScheduler and cached in
            // _isAnyProductListedAtCustomer. Later calls return the cached value without asking
            // the draft again.
            if (_isAnyProductListedAtCustomer == null)
            {
                await CustomTaskScheduler.Schedule(() => { _isAnyProductListedAtCustomer = _orderDraft.CheckIfExistAnyListedProduct(); });
            }

            return _isAnyProductListedAtCustomer.Value;
        }

        /// <summary>
        /// Setting Filter from GetFilter collection result to BusinessLayer filter result.
        /// </summary>
        private async Task<bool> SetProductFilter(ProductCollectionFilterBuilder filterBuilder, OrderProductFilterBase productFilter)
        {
            // Returns true when the filter is active or when its SetFilter call reports that it
            // changed the builder. A type or validation filter also stores its Value in the field
            // that GetOrderedProductsIdMatchesTypeAndValidationFilters reads, and it does so even
            // when the filter is inactive.
            bool result = false;

            if (productFilter is OrderItemTypeProductFilter)
            {
                _filterOrderItemType = ((OrderItemTypeProductFilter)productFilter).Value;
                result = productFilter.IsActive;
            }

            if (productFilter is OrderItemValidationProductFilter)
            {
                _filterValidationResultType = ((OrderItemValidationProductFilter)productFilter).Value;
                result = productFilter.IsActive;
            }

            // Every filter, whatever its type, is applied to the builder. A true result here
            // overrides an inactive filter's false.
            if (await productFilter.SetFilter(filterBuilder, _orderDraft))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Each call adds the three handlers again, so calls must be paired with
        /// UnHookPricingEvents to avoid handlers firing twice.
        /// </summary>
        private void HookPricingEvents()
        {
            _orderDraft.PricesChanged += HandleOrderDraftOnPricesChanged;
            _orderDraft.PricingInitilizationFinished += HandleOrderDraftOnPricingInitilizationFinished;
            _orderDraft.ExternalPricingFinished += HandleExternalPricingFinished;
        }

        private void UnHookPricingEvents()
        {
            // The null check lets the handlers be removed safely when no draft is attached.
            if (_orderDraft != null)
            {
                _orderDraft.PricesChanged -= HandleOrderDraftOnPricesChanged;
                _orderDraft.PricingInitilizationFinished -= HandleOrderDraftOnPricingInitilizationFinished;
                _orderDraft.ExternalPricingFinished -= HandleExternalPricingFinished;
            }
        }

        private async Task RefreshHeaderValidationIfNeededAsync()
        {
            // The header is revalidated only while _automaticValidation is on, with
            // RefreshValidation run through CustomTaskScheduler.
            if (_automaticValidation)
            {
                await CustomTaskScheduler.Schedule(RefreshValidation);
            }
        }

        private void RefreshItemsValidation()
        {
            // Every item currently held in _actualOrderItems is revalidated, with true passed to
            // each.
            foreach (EditableOrderItem actualOrderItem in _actualOrderItems.Values)
            {
                actualOrderItem.RefreshValidation(true);
            }
        }

        private async Task InitProductFiltersIfNecessary()
        {
            // Runs once per draft. It uses the filters cached in _currentGetFilters, or fetches
            // them, and applies them with a null builder. The flag is set only after both awaits
            // finish, so an exception leaves it false and the next call tries again.
            if (!_wasFilterSet)
            {
                CollectionPresenter<OrderProductFilterBase> filters = _currentGetFilters ?? await GetAvailableProductFiltersAsync();

                await SetProductFilterInternalAsync(null, filters, false);
                _wasFilterSet = true;
            }
        }

        private Tuple<OrderProductCollection, List<int>> LoadProductCollectionIfNecessary(ProductCollectionFilterBuilder filterBuilder, OrderProductSortingBuilder orderProductSorting)
        {
            OrderProductCollection loadedProductsCollection;
            List<int> outerFilteredProductIds;

            // Each call clones AvailableProducts and loads the clone with the given filter and
            // sorting, so the draft's own collection is not loaded here. The lock on SyncKey
            // serialises this with other code holding that lock. The returned tuple holds the
            // loaded clone and a copy of the ids that LoadItems returned.
            lock (SyncKey)
            {
                var newOrderProductCollection = _orderDraft.AvailableProducts.Clone();
                
                outerFilteredProductIds = new List<int>(newOrderProductCollection.LoadItems(filterBuilder, orderProductSorting));
                loadedProductsCollection = newOrderProductCollection;
            }

            return new Tuple<OrderProductCollection, List<int>>(loadedProductsCollection, outerFilteredProductIds);
        }

        private Tuple<OrderProductCollection, List<int>, OrderProductCollection> LoadAllAvailableProductCollectionIfNecessary(OrderProductSortingBuilder orderProductSorting)
        {
            // Item1 is a loaded clone, Item2 the ids loaded into it, and Item3 the
            // AvailableProducts instance the clone was made from.
            Tuple<OrderProductCollection, List<int>, OrderProductCollection> loadedProductsCollection;

            lock (SyncKey)
            {
                loadedProductsCollection = _allAvailableProductCollection;

                // The cache is rebuilt when it is empty or when the draft's AvailableProducts no
                // longer equals the instance stored in Item3. Otherwise the cached tuple is
                // returned as it was first sorted, whatever orderProductSorting is passed now.
                if (loadedProductsCollection == null || _orderDraft.AvailableProducts != _allAvailableProductCollection.Item3)
                {
                    // An empty filter builder loads every available product.
                    ProductCollectionFilterBuilder editedFilterBuilder = new ProductCollectionFilterBuilder();

                    OrderProductCollection orderProductCollectionSource = _orderDraft.AvailableProducts.Clone();
                    List<int> outerFilteredProductIds = new List<int>(orderProductCollectionSource.LoadItems(editedFilterBuilder, orderProductSorting));

                    loadedProductsCollection =
                        new Tuple<OrderProductCollection, List<int>, OrderProductCollection>(orderProductCollectionSource, outerFilteredProductIds, _orderDraft.AvailableProducts);

                    _allAvailableProductCollection = loadedProductsCollection;
                }
            }

            return loadedProductsCollection;
        }

        /// <summary>
        /// Partial count can raise only via ordered product presenter.
        /// Handler decide if event fire to increase or decrease ordered products count.
        /// </summary>
        private async void HandleOrderProductListPresenterOrderedProductsChanged(object sender, IsOrderedChangedEventArgs isOrderedChangedEventArgs)
        {
            // The sender must be an OrderProductListPresenter, or this cast throws.
            OrderProductListPresenter eventProductPresenter = (OrderProductListPresenter)sender;

            // GetOrderedItemsCountAsync is awaited before _orderedItemsIds is read. Its returned
            // value is not used here.
            await GetOrderedItemsCountAsync();

            // Only real transitions change the set and raise OrderedItemsCountChanged. A known id
            // reported as not ordered is removed, and an unknown id reported as ordered is added.
            // For example, with 5 ids and one becoming unordered, the event carries 5 and 4.
            // Repeated reports of the same state raise nothing.
            if (_orderedItemsIds.Contains(isOrderedChangedEventArgs.OrderItemIdentifier))
            {
                if (isOrderedChangedEventArgs.IsOrdered == false)
                {
                    int currentOrderedItemsCount = _orderedItemsIds.Count;

                    _orderedItemsIds.Remove(isOrderedChangedEventArgs.OrderItemIdentifier);
                    OnOrderedItemsCountChanged(new OrderedItemCountChangedEventArgs(currentOrderedItemsCount, _orderedItemsIds.Count));
                }
            }
            else
            {
                if (isOrderedChangedEventArgs.IsOrdered)
                {
                    int currentOrderedItemsCount = _orderedItemsIds.Count;

                    _orderedItemsIds.Add(isOrderedChangedEventArgs.OrderItemIdentifier);
                    OnOrderedItemsCountChanged(new OrderedItemCountChangedEventArgs(currentOrderedItemsCount, _orderedItemsIds.Count));
                }
            }

            // Unless quick order mode is on and the sender is the Ordered-type presenter, the
            // cached _orderedProducts presenter is unsubscribed, disposed and set to null.
            if (OrderMode.IsQuickOrderModeEnabled == false || eventProductPresenter.Type != OrderProductListPresenterType.Ordered)
            {
                if (_orderedProducts != null)
                {
                    _orderedProducts.OrderedProductsChanged -= HandleOrderProductListPresenterOrderedProductsChanged;
                    _orderedProducts.Dispose();   
                }
                _orderedProducts = null;
            }
        }

        /// <summary>
        /// Collects the product internal ids of order items whose product is in
        /// loadedProductsCollection and that have a positive quantity or are new rows. Each product
        /// appears once, even when several items reference it. For example, items for product 7
        /// with quantities 0 and 3 add 7 once, through the second item.
        /// </summary>
        private HashSet<int> GetOrderedProductsIds(OrderProductCollection loadedProductsCollection, OrderProductSortingBuilder orderProductSorting)
        {
            HashSet<int> orderedProductInternalIds = new HashSet<int>();

            var editableOrderItemCollection = _orderDraft.OrderItems;

            editableOrderItemCollection.LoadItems(new OrderItemCollectionFilterBuilder(), orderProductSorting);

            foreach (BusinessLayer.Documents.Orders.EditableOrderItem item in editableOrderItemCollection)
            {
                var itemProductInternalId = item.Product.ProductInternalId;
                // Items for products missing from the loaded collection are skipped entirely.
                if (loadedProductsCollection.GetProductByInternalId(itemProductInternalId) == null)
                {
                    continue;
                }

                if (!orderedProductInternalIds.Contains(itemProductInternalId))
                {
                    // A new row counts as ordered even at quantity zero or below.
                    if (item.Quantity > 0 || item.GetOrderRowQtyChangeStatus() == BusinessLayer.Documents.Orders.OrderRowQtyChangeStatus.NewRow)
                    {
                        orderedProductInternalIds.Add(itemProductInternalId);
                    }
                }
            }

            return orderedProductInternalIds;
        }

        private void ProcessCommitmentBudgetIfNecessary(IEnumerable<BudgetSpending> budgetSpendings)
        {
            // Runs only when a commitment with a budget and a positive amount exists and no
            // spending uses that budget. Otherwise ProcessBudgetSpendings handles it. The
            // commitment check comes first because the two checks after it dereference
            // Commitment.Budget.
            if (CheckIfIsCommitmentFilled() && GetBudgetUsedForCommitmentFromSpendings(budgetSpendings) == null && CheckIfIsCommitmentBudgetOverspent())
            {
                // The commitment budget's OverspendingAllowed decides between a Warning and an
                // Error.
                if (_orderDraft.Commitment.Budget.OverspendingAllowed)
                {
                    _failedValidations.Add(new OrderValidationResult<OrderValidationFailure>(
                        ValidationResultType.Warning,
                        OrderValidationFailure.OverspentBudgetOnCommitment));
                }
                else
                {
                    _failedValidations.Add(new OrderValidationResult<OrderValidationFailure>(
                        ValidationResultType.Error,
                        OrderValidationFailure.OverspentBudgetOnCommitment));
                }
            }
        }

        private void ProcessBudgetSpendings(IEnumerable<BudgetSpending> budgetSpendings)
        {
            // Each spending is checked against its own budget. A spending on the commitment's
            // budget must cover both the spending and the commitment amount. Any other spending
            // must cover only its own amount.
            foreach (BudgetSpending budgetSpending in budgetSpendings)
            {
                if (CheckIfIsCheckedBudgetSameAsInCommitment(budgetSpending))
                {
                    if (CheckIfIsCommitmentAndSpendingsBudgetOverspent(budgetSpending))
                    {
                        // An OverspentBudgetOnCommitment entry is added for every overspent
                        // spending that matches the commitment budget. Unlike the discount entry
                        // below, no existing entry is looked up first.
                        if (_orderDraft.Commitment.Budget.OverspendingAllowed)
                        {
                            _failedValidations.Add(new OrderValidationResult<OrderValidationFailure>(
                                ValidationResultType.Warning,
                                OrderValidationFailure.OverspentBudgetOnCommitment));
                        }
                        else
                        {
                            _failedValidations.Add(new OrderValidationResult<OrderValidationFailure>(
                                ValidationResultType.Error,
                                OrderValidationFailure.OverspentBudgetOnCommitment));
                        }

                        // A spending amount that differs from the commitment amount is treated as
                        // also covering discounts on the same budget.
                        if (CheckIfBudgetWasUsedForDiscountsToo(budgetSpending))
                        {
                            // A single OverspentBudgetOnDiscounts entry is shared by all budgets,
                            // and an Error outranks a Warning. For example, budget A allows
                            // overspending and adds a Warning, budget B does not and raises that
                            // entry to Error, and a later budget that allows overspending leaves
                            // it as Error.
                            OrderValidationResult<OrderValidationFailure> failedValidation =
                                _failedValidations.FirstOrDefault(x => x.Identification == OrderValidationFailure.OverspentBudgetOnDiscounts);

                            if (_orderDraft.Commitment.Budget.OverspendingAllowed)
                            {
                                if (failedValidation == null)
                                {
                                    _failedValidations.Add(new OrderValidationResult<OrderValidationFailure>(
                                        ValidationResultType.Warning,
                                        OrderValidationFailure.OverspentBudgetOnDiscounts));
                                }
                            }
                            else
                            {
                                if (failedValidation == null)
                                {
                                    _failedValidations.Add(new OrderValidationResult<OrderValidationFailure>(
                                        ValidationResultType.Error,
                                        OrderValidationFailure.OverspentBudgetOnDiscounts));
                                }
                                else
                                {
                                    failedValidation.Type = ValidationResultType.Error;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Budgets unrelated to the commitment can only produce the shared discount
                    // entry.
                    if (CheckIfSpendingBudgetIsOverspent(budgetSpending))
                    {
                        OrderValidationResult<OrderValidationFailure> failedValidation =
                            _failedValidations.FirstOrDefault(x => x.Identification == OrderValidationFailure.OverspentBudgetOnDiscounts);

                        // This uses the spending's own budget to decide whether overspending is
                        // allowed, not the commitment budget.
                        if (budgetSpending.Budget.OverspendingAllowed)
                        {
                            if (failedValidation == null)
                            {
                                _failedValidations.Add(new OrderValidationResult<OrderValidationFailure>(
                                    ValidationResultType.Warning,
                                    OrderValidationFailure.OverspentBudgetOnDiscounts));
                            }
                        }
                        else
                        {
                            if (failedValidation == null)
                            {
                                _failedValidations.Add(new OrderValidationResult<OrderValidationFailure>(
                                    ValidationResultType.Error,
                                    OrderValidationFailure.OverspentBudgetOnDiscounts));
                            }
                            else
                            {
                                failedValidation.Type = ValidationResultType.Error;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The remaining amount is the total, plus what GetOriginalTotalSpentAmount returns for
        /// this budget, minus committed and spent totals. It is overspent when below the commitment
        /// amount. For example, 1000 + 100 - (600 + 300) = 200, so a commitment of 250 is
        /// overspent.
        /// </summary>
        private bool CheckIfIsCommitmentBudgetOverspent()
        {
            return _orderDraft.Commitment.Budget.TotalAmount + _orderDraft.GetOriginalTotalSpentAmount(_orderDraft.Commitment.Budget) -
                   (_orderDraft.Commitment.Budget.TotalCommitment + _orderDraft.Commitment.Budget.TotalSpending) < _orderDraft.Commitment.Amount;
        }

        /// <summary>
        /// This uses the same remaining-amount formula for the spending's budget, compared with the
        /// spending amount only. For example, a remaining 200 against a spending of 150 is not
        /// overspent.
        /// </summary>
        private bool CheckIfSpendingBudgetIsOverspent(BudgetSpending budgetSpending)
        {
            return budgetSpending.Budget.TotalAmount + _orderDraft.GetOriginalTotalSpentAmount(budgetSpending.Budget.BlBudget) -
                   (budgetSpending.Budget.TotalCommitment + budgetSpending.Budget.TotalSpending) < budgetSpending.Amount;
        }

        /// <summary>
        /// The remaining amount must cover the spending plus the commitment. For example, a
        /// remaining 200 against 150 + 100 = 250 is overspent.
        /// </summary>
        private bool CheckIfIsCommitmentAndSpendingsBudgetOverspent(BudgetSpending budgetSpending)
        {
            return budgetSpending.Budget.TotalAmount + _orderDraft.GetOriginalTotalSpentAmount(budgetSpending.Budget.BlBudget) -
                   (budgetSpending.Budget.TotalCommitment + budgetSpending.Budget.TotalSpending) < budgetSpending.Amount + _orderDraft.Commitment.Amount;
        }

        private bool CheckIfIsCheckedBudgetSameAsInCommitment(BudgetSpending budgetSpending)
        {
            // A match needs a commitment budget, a positive commitment amount and equal budget
            // internal ids. A zero commitment amount never matches.
            return _orderDraft.Commitment.Budget != null && _orderDraft.Commitment.Amount > 0 &&
                   _orderDraft.Commitment.Budget.BudgetInternalId == budgetSpending.Budget.BlBudget.BudgetInternalId;
        }

        private bool CheckIfBudgetWasUsedForDiscountsToo(BudgetSpending budgetSpending)
        {
            // Equal amounts mean the spending is the commitment alone.
            return budgetSpending.Amount != _orderDraft.Commitment.Amount;
        }

        private BudgetSpending GetBudgetUsedForCommitmentFromSpendings(IEnumerable<BudgetSpending> budgetSpendings)
        {
            // Returns null when no spending uses the commitment's budget. Commitment.Budget must
            // not be null here, which the caller ensures by checking CheckIfIsCommitmentFilled
            // first.
            return budgetSpendings.FirstOrDefault(x => x.Budget.BlBudget.BudgetInternalId == _orderDraft.Commitment.Budget.BudgetInternalId);
        }

        private bool CheckIfIsCommitmentFilled()
        {
            // A commitment counts as filled only with a budget and a positive amount. A zero or
            // negative amount counts as not filled.
            return _orderDraft.Commitment.Budget != null && _orderDraft.Commitment.Amount > 0;
        }
    }
}
