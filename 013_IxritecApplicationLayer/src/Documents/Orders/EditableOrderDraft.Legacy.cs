/*
 * Keeps an editable order draft's application-layer state in step with the business-layer draft it
 * wraps, caching wrapped order items by order item internal id, related entities with paired
 * loaded flags, and the filter and sorting builders for its product collections. Business-layer
 * events such as item added or changed, external pricing finished and payment term changed update
 * these caches and the available, ordered and source product collections. UI notifications are
 * posted through ApplicationSessionContext.PostInUiContext rather than raised on the calling
 * thread. Filters are built twice on each change, once for the main collections and once for a
 * builder also limited to the source order. Pending pricing waits are completed through task
 * completion sources once pricing reports it has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BarcodeGenerator;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Infrastructure.Exceptions;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    #region Legacy

    public partial class EditableOrderDraft : Order, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Static, so one lock object is shared by every instance of the class, unlike the
        /// per-instance key used in UpdateWaitForInternalPricingFinishedTask.
        /// </summary>
        private static readonly object SyncKey = new object();

        #endregion

        #region Event Handlers

        /// <summary>
        /// Turns an external pricing notification into an ExternalPricingResult, refreshes the
        /// pricing and validation state, posts a totals change to the UI context, and only then
        /// completes the task that callers await.
        /// </summary>
        private void HandleExternalPricingFinished(object sender, NotifyExternalPricingFinishedEventArgs e)
        {
            // With no pending task there is no waiting caller, so the notification is ignored and
            // no state is refreshed.
            if (_getExternalPricingResultTask == null)
            {
                return;
            }

            // Null event arguments are treated as a failed pricing run without an error message.
            var externalPricingResult = e != null
                ? new ExternalPricingResult(e.Result, e.ErrorMessage)
                : new ExternalPricingResult(false);

            // Only a successful run drops the cached wrapped items; after a failure the existing
            // items are kept.
            if (externalPricingResult.Result)
            {
                ClearProductItems();
            }

            RefreshExternalPricingSuccessfullyFinished();
            RefreshAutomaticValidationIfNeeded();

            ApplicationSessionContext.Instance.PostInUiContext(OnTotalValuesChanged);

            // TrySetResult returns false instead of throwing if the task was already completed, so
            // a repeated notification does not fail here.
            _getExternalPricingResultTask.TrySetResult(externalPricingResult);
        }

        /// <summary>
        /// Clears the loaded-product cache and disposes each wrapped item before emptying the
        /// dictionary, so no item is dropped without being disposed.
        /// </summary>
        internal void ClearProductItems()
        {
            _productOrderItemLoaded.Clear();

            foreach (var item in _actualOrderItems.Values)
            {
                item.Dispose();
            }

            _actualOrderItems.Clear();
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Errors take precedence over warnings: failures of types Warning and Error give
        /// OneOrMoreErrorValidationsFailed, only Warning gives FailedOnlyWarningValidations, and a
        /// null validation or one with no failures gives IsValid.
        /// </summary>
        private ValidationStatus ValidationResultToValidationStatus(OrderValidation orderValidation)
        {
            var validationStatus = ValidationStatus.IsValid;

            if (orderValidation != null)
            {
                if (orderValidation.FailedValidations.Any(x => x.Type == ValidationResultType.Error))
                {
                    validationStatus = ValidationStatus.OneOrMoreErrorValidationsFailed;
                }
                else if (orderValidation.FailedValidations.Any())
                {
                    validationStatus = ValidationStatus.FailedOnlyWarningValidations;
                }
            }

            return validationStatus;
        }

        private void RaiseValidationStatusChangedEvent()
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // posted call cannot leave a null handler to invoke.
            var eventHandler = ValidationStatusChanged;
            if (eventHandler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => { eventHandler(this, EventArgs.Empty); });
            }
        }

        private void RaiseFailedValidationsChangedEvent()
        {
            var eventHandler = FailedValidationsChanged;
            if (eventHandler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => { eventHandler(this, EventArgs.Empty); });
            }
        }
        
        /// <summary>
        /// Compares the requested wholesaler with the business draft's current one, and on a
        /// difference stores the business customer (null when the argument is null), updates the
        /// product collections, and caches the argument with its loaded flag set so it is not
        /// loaded again. Returns whether anything changed.
        /// </summary>
        private bool SetWholesaler(Ixritec.ApplicationLayer.Customers.Customer wholesaler)
        {
            bool propertyChanged = false;

            if (!_valueComparer.Equals(_orderDraft.Wholesaler, wholesaler))
            {
                _orderDraft.Wholesaler = wholesaler?.BlCustomer;
                UpdateProductsAfterWholesalerChanged();

                propertyChanged = true;

                _wholesaler = wholesaler;
                _wholesalerIsLoaded = true;
            }

            return propertyChanged;
        }

        /// <summary>
        /// Writes the identifier only when the value comparer reports a difference, and returns
        /// whether it did so the caller can decide whether to raise a change notification.
        /// </summary>
        private bool SetIdentifier(string identifier)
        {
            bool propertyChanged = false;

            if (!_valueComparer.Equals(_orderDraft.Identifier, identifier))
            {
                _orderDraft.Identifier = identifier;
                propertyChanged = true;
            }

            return propertyChanged;
        }

        /// <summary>
        /// Resets each cached related object together with its loaded flag, so each value and flag
        /// pair is cleared at the same time.
        /// </summary>
        private void ClearCache()
        {
            _wholesaler = null;
            _billTo = null;
            _shipTo = null;
            _payer = null;
            _oneTimeCustomer = null;
            _codelistItem1 = null;
            _codelistItem2 = null;
            _codelistItem3 = null;
            _codelistItem4 = null;
            _codelistItem5 = null;
            _codelistItem6 = null;
            _paymentTerm = null;

            _wholesalerIsLoaded = false;
            _billToIsLoaded = false;
            _shipToIsLoaded = false;
            _payerIsLoaded = false;
            _oneTimeCustomerIsLoaded = false;
            _codelistItem1IsLoaded = false;
            _codelistItem2IsLoaded = false;
            _codelistItem3IsLoaded = false;
            _codelistItem4IsLoaded = false;
            _codelistItem5IsLoaded = false;
            _codelistItem6IsLoaded = false;
            _paymentTermIsLoaded = false;
        }

        /// <summary>
        /// Fans the change out to each product collection that exists; collections still null are
        /// skipped by the null-conditional calls.
        /// </summary>
        private void UpdateProductsAfterWholesalerChanged()
        {
            _availableProducts?.UpdateProductsAfterWholesalerChanged();
            _orderedProducts?.UpdateProductsAfterWholesalerChanged();
            _sourceProducts?.UpdateProductsAfterWholesalerChanged();
        }

        /// <summary>
        /// Same fan-out as the wholesaler case, for a delivery date change.
        /// </summary>
        private void UpdateProductsAfterDeliveryDateChanged()
        {
            _availableProducts?.UpdateProductsAfterDeliveryDateChanged();
            _orderedProducts?.UpdateProductsAfterDeliveryDateChanged();
            _sourceProducts?.UpdateProductsAfterDeliveryDateChanged();
        }

        /// <summary>
        /// The lock only covers posting the work; the pricing check itself runs later on the UI
        /// context, outside the lock.
        /// </summary>
        private void UpdateWaitForInternalPricingFinishedTask()
        {
            lock (_syncKey)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    // Completes the pending wait only when a draft exists and its pricing is no
                    // longer running, then clears the field so this method does not touch an
                    // already completed source.
                    if (_orderDraft != null && !_orderDraft.IsPricingRunning)
                    {
                        if (_waitForInternalPricingFinishedTaskCompletionSource != null)
                        {
                            // The IsCompleted check keeps SetResult from throwing on a source that
                            // has already finished.
                            if (!_waitForInternalPricingFinishedTaskCompletionSource.Task.IsCompleted)
                            {
                                _waitForInternalPricingFinishedTaskCompletionSource.SetResult(true);
                                _waitForInternalPricingFinishedTaskCompletionSource = null;
                                return;
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Rebuilds both filter builders from the stored full-text search and filters, and then
        /// always raises the products-changed events.
        /// </summary>
        private async Task RefreshProductCollectionFilter()
        {
            bool isAnyFilterActive = false;
            // The validation-result and item-type filters are reset on every rebuild and are not
            // restored from any stored value.
            _filterValidationResultType = null;
            _filterOrderItemType = null;
            var filterBuilder = new ProductCollectionFilterBuilder();
            var sourceFilterBuilder = new ProductCollectionFilterBuilder();

            if (!string.IsNullOrWhiteSpace(_fulltextSearch))
            {
                filterBuilder.FilterProductsUsingFulltext(_fulltextSearch);
                sourceFilterBuilder.FilterProductsUsingFulltext(_fulltextSearch);
                isAnyFilterActive = true;
            }

            if (_currentSetFilters != null)
            {
                foreach (var productFilter in _currentSetFilters)
                {
                    var resultFilter = await SetProductFilter(filterBuilder, productFilter);
                    // Only the main builder's results decide whether any filter counts as active;
                    // the source builder gets the same filters but its results are ignored.
                    if (resultFilter)
                    {
                        isAnyFilterActive = true;
                    }

                    await SetProductFilter(sourceFilterBuilder, productFilter);
                }
            }

            _isAnyFilterActive = isAnyFilterActive;
            // The new builders are assigned only after every awaited filter step has finished, so
            // until then the fields still hold the previous, complete builders.
            _filterBuilder = filterBuilder;
            _sourceFilterBuilder = sourceFilterBuilder;
            // The source builder is additionally limited to products from the source order, on top
            // of the user's filters.
            _sourceFilterBuilder.FilterProductsFromOrder(_sourceOrder);

            RaiseProductsChangedEvents();
        }

        /// <summary>
        /// Same rebuild as RefreshProductCollectionFilter, but it takes new filter values and
        /// stores them, and raising the change events is optional.
        /// </summary>
        private async Task SetProductFilterInternalAsync(
            string fulltextSearch,
            IEnumerable<OrderProductFilterBase> orderProductsFilters,
            bool withChangedEvents)
        {
            bool isAnyFilterActive = false;
            _filterValidationResultType = null;
            _filterOrderItemType = null;
            var filterBuilder = new ProductCollectionFilterBuilder();
            var sourceFilterBuilder = new ProductCollectionFilterBuilder();

            // The full-text value is stored before any await, while the filter list is stored only
            // at the end, after the builders have been replaced.
            _fulltextSearch = fulltextSearch;

            if (!string.IsNullOrWhiteSpace(fulltextSearch))
            {
                filterBuilder.FilterProductsUsingFulltext(fulltextSearch);
                sourceFilterBuilder.FilterProductsUsingFulltext(fulltextSearch);
                isAnyFilterActive = true;
            }

            if (orderProductsFilters != null)
            {
                foreach (var productFilter in orderProductsFilters)
                {
                    var filterResult = await SetProductFilter(filterBuilder, productFilter);
                    if (filterResult)
                    {
                        isAnyFilterActive = true;
                    }

                    await SetProductFilter(sourceFilterBuilder, productFilter);
                }
            }

            _isAnyFilterActive = isAnyFilterActive;
            _filterBuilder = filterBuilder;
            _sourceFilterBuilder = sourceFilterBuilder;
            _sourceFilterBuilder.FilterProductsFromOrder(_sourceOrder);

            if (withChangedEvents)
            {
                RaiseProductsChangedEvents();
            }

            // The enumerable itself is stored and enumerated again by
            // RefreshProductCollectionFilter, so it must still yield the same filters when that
            // method runs.
            _currentSetFilters = orderProductsFilters;
        }

        /// <summary>
        /// Maps a sorting choice to a builder. Every choice except product id and product name adds
        /// product name as a secondary ascending key, which orders ties. An unmatched sorting type
        /// returns an empty builder.
        /// </summary>
        private OrderProductSortingBuilder GetOrderSortingBuilder(IOrderProductSorting sorting)
        {
            var sortingBuilder = new OrderProductSortingBuilder();

            switch (sorting.SortingType)
            {
                case OrderProductSorting.ProductIdAscending:
                    sortingBuilder.AddSortingByProductId(SortingDirection.Ascending);
                    break;

                case OrderProductSorting.ProductNameAscending:
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;

                case OrderProductSorting.ProductSequenceNumberAscending:
                    sortingBuilder.AddSortingByProductSequenceNumber(SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;

                case OrderProductSorting.ProductTemplateSequenceNumberAscending:
                    sortingBuilder.AddSortingByTemplateSequenceNumber(SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;

                case OrderProductSorting.ProductListingSequenceNumberAscending:
                    // Listing order depends on the draft's customer and a one-element array
                    // holding its sales team.
                    sortingBuilder.AddSortingByProductListingSequenceNumber(
                        _customer,
                        new[] {_salesTeam},
                        SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;

                case OrderProductSorting.ProductPowerSequenceNumberAscending:
                    sortingBuilder.AddSortingByProductMinimumMustListSequenceNumber(
                        _customer,
                        new[] {_salesTeam},
                        SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;

                case OrderProductSorting.ProductAsOrderedAscending:
                    sortingBuilder.AddSortingByAsOrderedSequence(SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;

                case OrderProductSorting.CustomSorting:

                    // The cast throws InvalidCastException if a CustomSorting value is not carried
                    // by a CustomOrderProductSorting instance.
                    var customSorting = (CustomOrderProductSorting) sorting;

                    sortingBuilder.AddSortingByCustom(
                        BlOrderDraft,
                        customSorting.BlCustomOrderProductSorting);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
            }

            return sortingBuilder;
        }

        /// <summary>
        /// As an async void handler, any exception from the awaited call goes to the
        /// synchronization context and never reaches the event's raiser.
        /// </summary>
        private async void
            HandleEditableFieldsPresenterOnFieldsSaved(object sender, EventArgs eventArgs)
        {
            await NotifyProductsOnAdditionalProductInfoPossiblyChanged();
        }

        /// <summary>
        /// Walks the non-generic OrderProducts dictionary of the available collection only,
        /// skipping null entries and updating one product at a time.
        /// </summary>
        private async Task NotifyProductsOnAdditionalProductInfoPossiblyChanged()
        {
            if (_availableProducts != null)
            {
                foreach (DictionaryEntry item in _availableProducts.OrderProducts)
                {
                    if (item.Value != null)
                    {
                        await ((OrderProduct) item.Value).UpdateAdditionalProductInfo();
                    }
                }
            }
        }

        /// <summary>
        /// Drops the cached payment term and its loaded flag so the next read reloads it, then
        /// posts a refresh request to the UI context.
        /// </summary>
        private void BlOrderDraftOnPaymentTermChanged(object sender, EventArgs e)
        {
            _paymentTerm = null;
            _paymentTermIsLoaded = false;

            var eventHandler = PaymentTermRefreshNeeded;
            if (eventHandler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => { eventHandler(this, EventArgs.Empty); });
            }
        }

        /// <summary>
        /// Returns a sort key: null or non-standard types get int.MaxValue, and standard types
        /// without a sequence number get int.MaxValue - 1. In ascending order, numbered standard
        /// types come first, then unnumbered standard ones, then all others.
        /// </summary>
        private int GetTypeSequenceNumber(BusinessLayer.Documents.Orders.OrderItemType orderItemType)
        {
            if (orderItemType == null || !orderItemType.Type.Equals(OrderItemTypeType.Standard))
            {
                return int.MaxValue;
            }

            return ((OrderStandardItemType) orderItemType).Value.SequenceNumber ?? int.MaxValue - 1;
        }

        /// <summary>
        /// Standard types give their codelist value, both campaign kinds give the campaign name,
        /// and null or other types give an empty string.
        /// </summary>
        private string GetTypeName(BusinessLayer.Documents.Orders.OrderItemType orderItemType)
        {
            if (orderItemType == null)
            {
                return string.Empty;
            }

            if (orderItemType.Type.Equals(OrderItemTypeType.Standard))
            {
                return ((OrderStandardItemType) orderItemType).Value.Value;
            }

            if (orderItemType.Type.Equals(OrderItemTypeType.CampaignProduct))
            {
                return ((OrderCampaignItemType) orderItemType).Campaign.Name;
            }

            if (orderItemType.Type.Equals(OrderItemTypeType.CampaignConditionProduct))
            {
                return ((OrderCampaignConditionItemType) orderItemType).Campaign.Name;
            }

            return string.Empty;
        }

        /// <summary>
        /// Standard types give their codelist item id and both campaign kinds give the campaign id;
        /// null or other types fall back to int.MaxValue.
        /// </summary>
        private int GetTypeInternalId(BusinessLayer.Documents.Orders.OrderItemType orderItemType)
        {
            if (orderItemType == null)
            {
                return int.MaxValue;
            }

            if (orderItemType.Type.Equals(OrderItemTypeType.Standard))
            {
                return ((OrderStandardItemType) orderItemType).Value.CodelistItemInternalId;
            }

            if (orderItemType.Type.Equals(OrderItemTypeType.CampaignProduct))
            {
                return ((OrderCampaignItemType) orderItemType).Campaign.CampaignInternalId;
            }

            if (orderItemType.Type.Equals(OrderItemTypeType.CampaignConditionProduct))
            {
                return ((OrderCampaignConditionItemType) orderItemType).Campaign.CampaignInternalId;
            }

            return int.MaxValue;
        }

        #endregion

        #region OrderDraft Async API

        #region Event Handlers

        /// <summary>
        /// Added and changed items both go through the same refresh, which finds an existing
        /// wrapper or creates a new one.
        /// </summary>
        private async void HandleOnOrderDraftOnItemAdded(object sender, Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem e)
        {
            await ActualOrderItemRefreshAsync(e);
        }

        private async void HandleOnOrderDraftOnItemChanged(object sender, Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem e)
        {
            await ActualOrderItemRefreshAsync(e);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Refreshes or creates the application-layer wrapper for a business order item, keyed by
        /// order item internal id, and returns it.
        /// </summary>
        internal async Task<EditableOrderItem> ActualOrderItemRefreshAsync(
            Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem editableOrderItem)
        {
            EditableOrderItem orderItem = null;
            var orderInternalId = editableOrderItem.OrderItemInternalId;
            var productInternalId = editableOrderItem.Product.ProductInternalId;

            if (_actualOrderItems.ContainsKey(orderInternalId))
            {
                orderItem = _actualOrderItems[orderInternalId];
                // Computed before the business item is replaced, because it needs the old
                // quantity. Old 0 and new 5 gives true, as does old 3 and new 0, while old 3 and
                // new 5 gives false, so products are only notified when a quantity moves to or
                // from zero.
                var isOrderChanged = _actualOrderItems[orderInternalId].BlEditableOrderItem.Quantity ==
                                     decimal.Zero
                                     || editableOrderItem.Quantity == decimal.Zero;
                _actualOrderItems[orderInternalId].BlEditableOrderItem = editableOrderItem;
                // ItemType is read through CustomTaskScheduler and its value discarded before the
                // change-status check runs.
                await CustomTaskScheduler.Schedule(() => { var _ = _actualOrderItems[orderInternalId].ItemType; });
                await _actualOrderItems[orderInternalId].CheckIfChangeStatusChangedAsync();

                if (isOrderChanged)
                {
                    await OrderedChangedForProductAsync(productInternalId);
                }
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    orderItem = EditableOrderItem.Create(
                        editableOrderItem,
                        this,
                        GetEditableOrderDraftConfiguration());
                });
                // Every newly created wrapper is tracked for disposal, even one that is not stored
                // below.
                _orderItemsToDispose.Add(orderItem);

                // Checked again after the await, because another refresh for the same id may have
                // added an entry while the item was being created.
                if (!_actualOrderItems.ContainsKey(editableOrderItem.OrderItemInternalId))
                {
                    _actualOrderItems.Add(editableOrderItem.OrderItemInternalId, orderItem);
                    OnOrderItemChanged(orderItem);
                }

                AddOrderItemToOrderProduct(productInternalId, orderItem);
            }

            return orderItem;
        }

        /// <summary>
        /// Counts the characters before the first occurrence of the culture's decimal separator
        /// character in value.ToString(). With "." and 12345.67, "12345" has length 5, so a limit
        /// of 4 returns true. A minus sign counts as a character, so -1234 also has length 5.
        /// </summary>
        internal static bool HasMoreIntegerDigitsThan(decimal value, int maxDigitsCount)
        {
            var decimalSeparator = CurrentCulture.Instance.Get().NumberFormat.NumberDecimalSeparator;

            return value.ToString().Split(decimalSeparator[0])[0].Length > maxDigitsCount;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Product collections are keyed by the product id as a string; the same wrapper is added
        /// to each of the three collections that has the product.
        /// </summary>
        private void AddOrderItemToOrderProduct(int productInternalId, EditableOrderItem orderItem)
        {
            var productInternalIdLiteral = productInternalId.ToString();

            if (_availableProducts != null && _availableProducts.OrderProducts.ContainsKey(productInternalIdLiteral))
            {
                var orderProduct = _availableProducts.OrderProducts[productInternalIdLiteral];
                orderProduct?.Add(orderItem);
            }

            if (_orderedProducts != null && _orderedProducts.OrderProducts.ContainsKey(productInternalIdLiteral))
            {
                var orderProduct = _orderedProducts.OrderProducts[productInternalIdLiteral];
                orderProduct?.Add(orderItem);
            }

            if (_sourceProducts != null && _sourceProducts.OrderProducts.ContainsKey(productInternalIdLiteral))
            {
                var orderProduct = _sourceProducts.OrderProducts[productInternalIdLiteral];
                orderProduct?.Add(orderItem);
            }
        }

        /// <summary>
        /// Notifies the product in each collection that contains it, one after another, so its
        /// ordered state can be recalculated.
        /// </summary>
        private async Task OrderedChangedForProductAsync(int productInternalId)
        {
            var productInternalIdLiteral = productInternalId.ToString();

            if (_availableProducts != null && _availableProducts.OrderProducts
                    .ContainsKey(productInternalIdLiteral))
            {
                var orderProduct = _availableProducts.OrderProducts[productInternalIdLiteral];

                if (orderProduct != null)
                {
                    await orderProduct.HandleIsOrderedChanged();
                }
            }

            if (_orderedProducts != null && _orderedProducts.OrderProducts.ContainsKey(productInternalIdLiteral))
            {
                var orderProduct = _orderedProducts.OrderProducts[productInternalIdLiteral];

                if (orderProduct != null)
                {
                    await orderProduct.HandleIsOrderedChanged();
                }
            }

            if (_sourceProducts != null && _sourceProducts.OrderProducts.ContainsKey(productInternalIdLiteral))
            {
                var orderProduct = _sourceProducts.OrderProducts[productInternalIdLiteral];

                if (orderProduct != null)
                {
                    await orderProduct.HandleIsOrderedChanged();
                }
            }
        }

        /// <summary>
        /// Raises the applicable-manual-discounts event on each cached wrapped item.
        /// </summary>
        private void RaiseApplicableManualDiscountsChangedForAllItems()
        {
            foreach (var item in _actualOrderItems.Values)
            {
                item.RaiseApplicableManualDiscountsChangedEvent();
            }
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Starts with an empty list, then loads the codelist on the custom scheduler and wraps
        /// each business codelist item in an application-layer item.
        /// </summary>
        private async Task<IEnumerable<CodelistItem>> GetAvailableOrderItemTypesAsync()
        {
            IEnumerable<CodelistItem> result = new List<CodelistItem>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var collection = EditableOrderItemCollection.AvailableOrderItemTypes;
                collection.LoadItems();

                result = collection.Select(codelistItem => new CodelistItem(codelistItem)).ToList();
            });

            return result;
        }

        /// <summary>
        /// Keeps filters that have items to offer, plus related-monitoring and campaign filters,
        /// which are kept even when they have no items.
        /// </summary>
        private async Task<CollectionPresenter<OrderProductFilterBase>> GetAvailableProductFiltersInternAsync(
            List<OrderProductFilterBase> availableFilters)
        {
            var displayableFilters = new List<OrderProductFilterBase>();

            foreach (var productFilter in availableFilters)
            {
                if (productFilter.HasAvailableItems ||
                    productFilter.Type == OrderProductFilterType.RelatedMonitoring ||
                    productFilter.Type == OrderProductFilterType.Campaign)
                {
                    displayableFilters.Add(productFilter);
                }
            }

            return new CollectionPresenter<OrderProductFilterBase>(displayableFilters);
        }

        private OrderCustomValidationNavigationActionType GetCustomValidationNavigationActionType(
            Ixritec.BusinessLayer.Documents.Orders.OrderCustomValidationNavigationActionType
                blCustomValidationNavigationActionType)
        {
            // Any business value not mapped below becomes None. The header overview and the header
            // discounts navigate to the order header.
            var customValidationNavigationActionType = OrderCustomValidationNavigationActionType.None;

            switch (blCustomValidationNavigationActionType)
            {
                case Ixritec.BusinessLayer.Documents.Orders.OrderCustomValidationNavigationActionType.OrderHeaderOverview:
                case Ixritec.BusinessLayer.Documents.Orders.OrderCustomValidationNavigationActionType.OrderHeaderDiscounts:
                    customValidationNavigationActionType = OrderCustomValidationNavigationActionType.OrderHeader;
                    break;

                case Ixritec.BusinessLayer.Documents.Orders.OrderCustomValidationNavigationActionType.OrderRows:
                    customValidationNavigationActionType = OrderCustomValidationNavigationActionType.OrderRows;
                    break;
            }

            return customValidationNavigationActionType;
        }

        /// <summary>
        /// Builds one key list for each input entry, keeping positions: a null product list gives
        /// null, an empty one gives an empty list without loading anything, and otherwise order
        /// item keys are loaded, through the entry's builder when one is given.
        /// </summary>
        private async Task<List<List<string>>> PrepareProductIdsForQuickOrderAsync(
            List<(List<OrderProductsKey>, OrderItemCollectionFilterBuilder)> productsList)
        {
            var productItemsList = new List<List<string>>();

            foreach (var productIdCollection in productsList)
            {
                if (productIdCollection.Item1 != null)
                {
                    List<string> productKeys = new List<string>();
                    if (productIdCollection.Item1.Any())
                    {
                        IList<EditableOrderItemPrimaryKey> orderItemPrimaryKeys = null;

                        await CustomTaskScheduler.Schedule(() =>
                        {
                            orderItemPrimaryKeys = productIdCollection.Item2 != null
                                ? _orderDraft.OrderItems.LoadItems(productIdCollection.Item2).ToList()
                                : _orderDraft.OrderItems.LoadItems().ToList();
                        });

                        foreach (var orderProductKey in productIdCollection.Item1)
                        {
                            // A key matches on product id, and also on order item id when the
                            // requested key carries one.
                            var productOrderItems = orderItemPrimaryKeys
                                .Where(x => x.Equals(orderProductKey.ProductInternalId) && (!orderProductKey.OrderItemInternalId.HasValue || x.OrderItemInternalId == orderProductKey.OrderItemInternalId.GetValueOrDefault())).ToList();

                            if (productOrderItems.Any())
                            {
                                foreach (var productOrderItem in productOrderItems)
                                {
                                    // Product 42 with order items 7 and 9 gives "42_7" and "42_9";
                                    // a product with no matching items gives just its id, such as
                                    // "43".
                                    productKeys.Add($"{orderProductKey.ProductInternalId}{'_'}{productOrderItem.OrderItemInternalId}");
                                }
                            }
                            else
                            {
                                productKeys.Add($"{orderProductKey.ProductInternalId}");
                            }
                        }
                    }

                    productItemsList.Add(productKeys);
                }
                else
                {
                    productItemsList.Add(null);
                }

            }

            return productItemsList;
        }

        #endregion

        /// <summary>
        /// Protected and virtual so a derived class can change how the count change is raised; with
        /// no subscribers nothing is invoked.
        /// </summary>
        protected virtual void OnOrderedItemsCountChanged(OrderedItemCountChangedEventArgs e)
        {
            OrderedItemsCountChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Completes at once when no barcode scanner is attached; otherwise waits for the scanner's
        /// pending operations.
        /// </summary>
        private async Task WaitForAllBarcodeOperationFinishedAsync()
        {
            if (OrderBarcodeScanner != null)
            {
                await OrderBarcodeScanner.WaitForAllOperationFinishedAsync();
            }
        }
    }

    #endregion
}
