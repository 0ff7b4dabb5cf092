using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Discounts;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Products;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;
using OrderPrintTemplate = Ixritec.ApplicationLayer.PrintTemplates.OrderPrintTemplate;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public partial class EditableOrderDraft : Order, IDisposable
    {
        #region Async methods ready to use

        /// <summary>
        /// Gets an asynchronous Order Codelist5 value.
        /// </summary>
        /// <returns>The <see cref="Task"/> for completion of async action returning Codelist5 value <see cref="CodelistItem"/> associated with the order.</returns>
        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            // The flag, not a null check, marks the value as loaded, so a null Codelist5 value is
            // cached too and not read again. The flag is set only after the value is assigned.
            if (!_codelistItem5IsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _codelistItem5 = null;
                    if (_orderDraft.Codelist5Value != null)
                    {
                        _codelistItem5 = new CodelistItem(_orderDraft.Codelist5Value);
                    }
                    _codelistItem5IsLoaded = true;
                });
            }

            return _codelistItem5;
        }

        /// <summary>
        /// Gets an asynchronous Order Codelist6 value.
        /// </summary>
        /// <returns>The <see cref="Task"/> for completion of async action returning Codelist6 value <see cref="CodelistItem"/> associated with the order.</returns>
        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            if (!_codelistItem6IsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _codelistItem6 = null;
                    if (_orderDraft.Codelist6Value != null)
                    {
                        _codelistItem6 = new CodelistItem(_orderDraft.Codelist6Value);
                    }
                    _codelistItem6IsLoaded = true;
                });
            }

            return _codelistItem6;
        }

        /// <summary>
        /// Gets an asynchronous Order payment term.
        /// </summary>
        /// <returns>The <see cref="Task"/> for completion of async action returning <see cref="PaymentTerm"/> associated with the order.</returns>
        public async Task<PaymentTerm> GetPaymentTermAsync()
        {
            if (!_paymentTermIsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _paymentTerm = null;
                    if (_orderDraft.PaymentTerm != null)
                    {
                        _paymentTerm = new PaymentTerm(_orderDraft.PaymentTerm);
                    }
                    _paymentTermIsLoaded = true;
                });
            }

            return _paymentTerm;
        }

        /// <summary>
        /// Gets an asynchronous Order delivery date value.
        /// </summary>
        /// <returns>The <see cref="Task"/> for completion of async action returning <see cref="DateTime"/> (or null) the delivery date value associated with the order.</returns>
        public async Task<DateTime?> GetDeliveryDateAsync()
        {
            // The delivery date is not cached and is read again on every call.
            DateTime? orderdeliveryTime = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                orderdeliveryTime = _orderDraft.DeliveryDate;
            });
            return orderdeliveryTime;
        }

        /// <summary>
        /// The asynchronous set an identifier to an order.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The <see cref="Task"/> for completion of async code.</returns>
        public async Task SetIdentifierAsync(string identifier)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Validation is refreshed only when SetIdentifier reports true.
                if (SetIdentifier(identifier))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        /// <summary>
        /// The asynchronous save signature of the order.
        /// </summary>
        /// <param name="signature">The captured signature.</param>
        /// <returns>The <see cref="Task"/> for completion of async code.</returns>
        public async Task SetSignatureAsync(byte[] signature)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _orderDraft.Signature = signature;
                RefreshAutomaticValidationIfNeeded();
            });
        }

        /// <summary>
        /// Disables automatic validation of the the order and it's items.
        /// </summary>
        public void DisalbeAutomaticValidation()
        {
            _automaticValidation = false;
            _orderDraft.OrderValidation = new OrderValidation(false);
        }

        /// <summary>
        /// The asynchronous enables automatic validation of the the order and it's items.
        /// </summary>
        /// <returns>The <see cref="Task"/> for completion of async code.</returns>
        public async Task EnableAutomaticValidationAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                RefreshValidation();
                RefreshItemsValidation();
            });
            // The flag turns on only after both refreshes have run on the scheduler.
            _automaticValidation = true;
            _orderDraft.OrderValidation = new OrderValidation(true);
        }

        public async Task<CollectionPresenter<OrderProductFilterBase>> GetAvailableProductFiltersAsync()
        {
            // Clean up
            _campaignProductFilter = null;
            _wholesalerListingProductFilter = null;

            var availableFilterFromConfiguration = await Configuration.GetAvailableProductFiltersAsync();
            // The validation filter is always first and the item type filter second, which shifts
            // every configured filter back by two positions.
            availableFilterFromConfiguration.Insert(0, new OrderItemValidationProductFilter());
            availableFilterFromConfiguration.Insert(1, new OrderItemTypeProductFilter(await GetAvailableOrderItemTypesAsync()));

            var result = await GetAvailableProductFiltersInternAsync(availableFilterFromConfiguration);

            var campaignFilter = result.FirstOrDefault(x => x.Type == OrderProductFilterType.Campaign);
            if (campaignFilter != null)
            {
                _campaignProductFilter = (CampaignProductFilter)campaignFilter;
                // The index is taken from the list before the campaign filter may be removed
                // below. It therefore counts positions in that unfiltered list, and the field
                // stays set even if the filter is then dropped.
                _campaignFilterProductFilterIndex = result.ToList().IndexOf(campaignFilter);
            }

            var wholesalerListingFilter = result.FirstOrDefault(x => x.Type == OrderProductFilterType.WholesalerListing);
            if (wholesalerListingFilter != null)
            {
                _wholesalerListingProductFilter = (WholesalerListingProductFilter)wholesalerListingFilter;
            }

            var customerListingFilter = result.FirstOrDefault(x => x.Type == OrderProductFilterType.CustomerListing);
            // The listing check runs only when a customer listing filter exists. Only then is the
            // filter switched to its positive value.
            if (customerListingFilter != null && await CheckIfExistAnyProductListedAtCustomerAsync())
            {
                ((CustomerListingProductFilter)customerListingFilter).SetPositiveValue();
            }

            // Without a delivery date the campaign filter is left out of the returned list.
            if (campaignFilter != null && !(await GetDeliveryDateAsync()).HasValue)
            {
                result = new CollectionPresenter<OrderProductFilterBase>(result.Where(x => x.Type != OrderProductFilterType.Campaign).ToList());
            }

            _currentGetFilters = result;
            return result;
        }

        public async Task<IEnumerable<IOrderProductSorting>> GetAvailableSortingsAsync()
        {
            return await Configuration.GetAvailableProductSortingAsync(_customer, SourceOrderIsTemplate, true);
        }

        public async Task<EditableFieldsPresenter> GetAvailableFieldsAsync()
        {
            // The handler is detached from the previous presenter before it is replaced, so saved
            // fields are not handled for stale presenters.
            if (_editableFieldsPresenter != null)
            {
                _editableFieldsPresenter.FieldsSaved -= HandleEditableFieldsPresenterOnFieldsSaved;
            }
            var fields = await Configuration.GetAvailableOrderFieldsAsync(false);
            // The cast throws InvalidCastException if the configuration returns another
            // FieldsPresenter type for editable fields.
            _editableFieldsPresenter = (EditableFieldsPresenter) fields;
            _editableFieldsPresenter.FieldsSaved += HandleEditableFieldsPresenterOnFieldsSaved;
            return _editableFieldsPresenter;
        }

        public async Task<FieldsPresenter> GetAvailableFieldsAsReadOnlyAsync()
        {
            return await Configuration.GetAvailableOrderFieldsAsync(true);
        }

        public async Task<CollectionPresenter<OrderStatistic>> GetOrderStatisticsAsync(System.Globalization.CultureInfo cultureInfo)
        {
            return await Configuration.GetOrderStatisticsAsync(cultureInfo);
        }
#if MANUAL_DISCOUNT_HIERARCHY
        // Written for a hierarchy of manual-discount groups that no part holds; nothing calls it, so it
        // stays out of the build (see README).
        public async Task<CollectionPresenter<ApplicableManualDiscount>> GetApplicableManualDiscountsAsync()
        {
            // Only root discounts of the hierarchy are offered.
            var collection = GetManualDiscounts().RootsOfHierarchy;
            var result = new CollectionPresenter<ApplicableManualDiscount>();
            // Both calls rebuild the presenters held by this draft and dispose the previous ones,
            // so presenters returned earlier by those methods are no longer usable.
            var orderedProducts = (await GetOrderedProductsAsync()).CachedOrderProductCollection;
            var availableProducts = (await GetAvailableProductsAsync()).CachedOrderProductCollection;

            foreach (var discount in collection)
            {
                // Every root discount is added, even when none of its products are loaded, in
                // which case both lists stay empty.
                var applicableDiscount = new ApplicableManualDiscount {ManualDiscountGroup = discount, ApplicableProductsOrders = new CollectionPresenter<OrderProductPresenter>(), ApplicableProductsAvailable = new CollectionPresenter<OrderProductPresenter>()};

                for (var i = 0; i < discount.ProductsAssignedForProductDiscountMap.Count; i++)
                {
                    var product = discount.ProductsAssignedForProductDiscountMap[i];
                    // A product found among the ordered products goes only to
                    // ApplicableProductsOrders, and continue skips the available lookup. Each
                    // product therefore lands in at most one of the two lists.
                    var orderProduct = orderedProducts.FirstOrDefault(x => x.ProductInternalId == product.InternalId);
                    if (orderProduct != null)
                    {
                        applicableDiscount.ApplicableProductsOrders.Add(orderProduct);
                        continue;
                    }

                    var availableProduct = availableProducts.FirstOrDefault(x => x.ProductInternalId == product.InternalId);
                    if (availableProduct != null)
                    {
                        applicableDiscount.ApplicableProductsAvailable.Add(availableProduct);
                    }
                }
                result.Add(applicableDiscount);
            }

            return result;
        }
#endif
        internal Task<CollectionPresenter<DiscountDefinition>> GetManualDiscountForProductAndRowTypeAsync(Product product, BusinessLayer.Codelists.CodelistItem rowType)
        {
            var tcs = new TaskCompletionSource<CollectionPresenter<DiscountDefinition>>();
            var request = _orderDraft.GetManualDiscountProductRequest(product, rowType);
            var handler = new EventHandler((sender, e) => HandleOnManualDiscountsProductREquestFinished(sender, e, tcs));
            request.DiscountsLoaded += handler;
            CustomTaskScheduler.Schedule(request.Post);
            // The task completes only when DiscountsLoaded is raised on this request.
            return tcs.Task;
        }
        private async void HandleOnManualDiscountsProductREquestFinished(object sender, EventArgs e, TaskCompletionSource<CollectionPresenter<DiscountDefinition>> taskCompletionSource)
        {
            var discountProductRequest = (ManualDiscountProductRequest)sender;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Only discounts in Manual mode are returned. TrySetResult does not throw if
                // the event is raised again.
                var discounts = discountProductRequest.GetManualDiscounts().Where(x => x.Mode == DiscountMode.Manual).ToList();
                taskCompletionSource.TrySetResult(new CollectionPresenter<DiscountDefinition>(discounts));
            });
        }
        /// <summary>
        /// The asynchronous save the editable order draft as final order.
        /// </summary>
        /// <returns>The <see cref="Task"/> for completion of async code returning the <see cref="FinalOrder"/> that was saved.</returns>
        /// <exception cref="InvalidOperationException">Thrown when order has an external pricing mode mandatory and external pricing has not finished yet.</exception>
        public async Task<FinalOrder> SaveAsFinalAsync()
        {
            // This check runs before any waiting or unhooking, so a rejected call leaves the draft
            // and its pricing events as they were.
            if (ExternalPricingMode == ExternalPricingMode.Mandatory && !_externalPricingSuccessfullyFinished)
            {
                throw new InvalidOperationException();
            }

            // Pending barcode and internal pricing work must finish first, so the saved order
            // includes their results.
            await WaitForAllBarcodeOperationFinishedAsync();
            await WaitForInternalPricingFinishedAsync();

            // Pricing events are unhooked before the save runs, so they stay unhooked even if
            // SaveAsFinal throws.
            UnHookPricingEvents();

            FinalOrder finalOrder = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var blFinalOrder = _orderDraft.SaveAsFinal();
                finalOrder = new FinalOrder(blFinalOrder, _isOutsideActivity, _orderDraftCreated);
            });
            
            if (_saveFinalOrderExecuted != null)
            {
                await _saveFinalOrderExecuted(finalOrder);
            }

            if (_finalOrderForEdit != null)
            {
                // When editing an existing final order, it receives the newly saved business
                // object.
                _finalOrderForEdit.SetFinalOrderAfterSave(finalOrder.BlFinalOrder);
            }
            // The product basket is committed only for orders made within the current customer
            // activity.
            if (!_isOutsideActivity)
            {
                await ProductBasket.Instance.CommitChangesAsync();
                await ApplicationSessionContext.Instance.CurrentCustomerActivity.ClearNoOrderReasonIfNeeded();
            }

            // Gamification is recalculated last, after the order and basket are saved.
            await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Orders, OrderInternalId);
            return finalOrder;
        }

        /// <summary>
        /// The asynchronous save the editable order draft as draft.
        /// </summary>
        /// <returns>The <see cref="Task"/> for completion of async code.</returns>
        public async Task SaveAsDraftAsync()
        {
            await WaitForAllBarcodeOperationFinishedAsync();
            await WaitForInternalPricingFinishedAsync();

            UnHookPricingEvents();

            // Computed before the save, because it must reflect the id as it stood beforehand. A
            // custom copy counts as new even when it already has an id.
            var isNew = _orderDraft.OrderInternalId == null || IsCustomCopy;

            await CustomTaskScheduler.Schedule(() => _orderDraft.SaveAsDraft());

            var orderDraft =  new OrderDraft(_orderDraft, true, _isOutsideActivity, _orderDraft, _orderDraftCreated);
            if (_saveOrderDraftExecuted != null)
            {
                await _saveOrderDraftExecuted(orderDraft, isNew);
            }

            if (!_isOutsideActivity)
            {
                await ProductBasket.Instance.CommitChangesAsync();
            }

            // The saved draft becomes the source order from here on.
            _sourceOrder = _orderDraft;
        }

        public async Task<PrintFile> PrintAsync(OrderPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            await WaitForAllBarcodeOperationFinishedAsync();
            await WaitForInternalPricingFinishedAsync();

            // The exception is caught inside the scheduled action and rethrown on the caller.
            // Because of throw exception, the stack trace restarts at this method.
            Exception exception = null;
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    printFile = _orderDraft.Print(printTemplate.BlOrderPrintTemplate, (BusinessLayer.Infrastructure.Printing.PrintEngineExportType) printEngineExportType);
                }
                catch (Exception e)
                {
                    exception = e;
                }
            });
            if (exception != null)
            {
                throw exception;
            }
            PrintFile printFileResult = null;
            // A null print file from the business layer gives a null result.
            if (printFile != null)
            {
                printFileResult = new PrintFile(printFile);
            }

            return printFileResult;
        }

        public async Task<CollectionPresenter<OrderPrintTemplate>> GetAvailablePrintTemplatesAsync()
        {
            var printtemplates = new List<OrderPrintTemplate>();

            var filter = new PrintTemplateCollectionFilterBuilder();
            filter.FilterOrderPrintTemplates();
            // Only order templates in formats the session supports are loaded. With no matches the
            // collection is empty.
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(() =>
            {
                var orderPrintTemplates = new PrintTemplateCollection();
                orderPrintTemplates.LoadItems(filter);
                printtemplates = orderPrintTemplates.Select(x => new OrderPrintTemplate((BusinessLayer.PrintTemplates.OrderPrintTemplate)x)).ToList();
            });

            return new CollectionPresenter<OrderPrintTemplate>(printtemplates);
        }

        public async Task RevertChangesAsync()
        {
            UnHookPricingEvents();
            // Presenters are detached and disposed before the revert callback and the basket
            // revert run.
            if (_availableProducts != null)
            {
                _availableProducts.OrderedProductsChanged -= HandleOrderProductListPresenterOrderedProductsChanged;
                _availableProducts.Dispose();
            }
            _availableProducts = null;

            if (_orderedProducts != null)
            {
                _orderedProducts.Dispose();
            }
            _orderedProducts = null;

            if (_sourceProducts != null)
            {
                _sourceProducts.OrderedProductsChanged -= HandleOrderProductListPresenterOrderedProductsChanged;
                _sourceProducts.Dispose();
            }
            _sourceProducts = null;
            // Disposed without a null check, so the cache must exist.
            _orderProductsCache.Dispose();

            if (_revertChangesDraft != null)
            {
                await _revertChangesDraft();
            }

            if (!_isOutsideActivity)
            {
                await ProductBasket.Instance.RevertChangesAsync();
            }

            if (IsCustomCopy)
            {
                // A custom copy is deleted on revert rather than kept.
                await CustomTaskScheduler.Schedule(() => _orderDraft.Delete());
            }

            _allAvailableProductCollection = null;
        }

        public async Task<OrderProductListPresenter> GetAvailableProductsAsync()
        {
            // Each call disposes the presenter returned by the previous call.
            if (_availableProducts != null)
            {
                _availableProducts.OrderedProductsChanged -= HandleOrderProductListPresenterOrderedProductsChanged;
                _availableProducts.Dispose();
            }
            _availableProducts = null;
           

            await InitProductFiltersIfNecessary();
            List<OrderProductsKey> orderedProductIds = null;
            // With no active filter, an empty filter builder loads the unfiltered product set.
            var filterBuilder = _isAnyFilterActive ? _filterBuilder : new ProductCollectionFilterBuilder();
            Tuple<OrderProductCollection, List<int>> loadedProductsCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                loadedProductsCollection = LoadProductCollectionIfNecessary(filterBuilder, _productSorting);
                
                // Ordered ids are collected only when an item type or validation filter is set.
                // Otherwise null is passed on.
                if (_filterOrderItemType != null || _filterValidationResultType.HasValue)
                {
                    orderedProductIds = GetOrderedProductsIdMatchesTypeAndValidationFilters(null);
                }
            });



            if (OrderMode.IsQuickOrderModeEnabled)
            {
                var orderItemFilter = new OrderItemCollectionFilterBuilder();
                orderItemFilter.FilerOnlyOrdered();
                // Both id lists are prepared in one call. The first result belongs to the loaded
                // products, the second to the items restricted to ordered ones.
                var result = await PrepareProductIdsForQuickOrderAsync(new List<(List<OrderProductsKey> productIds, OrderItemCollectionFilterBuilder filter)>
                {
                    (loadedProductsCollection.Item2.Select(x => new OrderProductsKey(x)).ToList(), null),
                    (orderedProductIds, orderItemFilter)
                });
                var productIds = result[0];
                var itemProductIds = result[1];
                _availableProducts = new QuickOrderProductListPresenter(loadedProductsCollection.Item1, this, _isAnyFilterActive, itemProductIds, productIds, OrderProductListPresenterType.Available);
            }
            else
            {
                _availableProducts = new StandardOrderProductListPresenter(loadedProductsCollection.Item1, this, _isAnyFilterActive, orderedProductIds?.Select(x => x.ProductInternalId.ToString()).ToList(), loadedProductsCollection.Item2.Select(x => x.ToString()).ToList(), OrderProductListPresenterType.Available);
            }
            _availableProducts.OrderedProductsChanged += HandleOrderProductListPresenterOrderedProductsChanged;
            return _availableProducts;
        }

        public async Task<OrderProductListPresenter> GetOrderedProductsAsync()
        {
            if (_orderedProducts != null)
            {
                _orderedProducts.OrderedProductsChanged -= HandleOrderProductListPresenterOrderedProductsChanged;
                _orderedProducts.Dispose();
            }
            _orderedProducts = null;
            
            await InitProductFiltersIfNecessary();
            List<OrderProductsKey> orderedProductIdsMatchesFilter = null;

            // When filtering is allowed only on all products, the ordered list ignores the
            // filters. Only a non-blank fulltext search still applies and counts as an active
            // filter.
            var isFilteringDisabled = await GetAllowFilteringOnlyOnAllProductsAsync();
            var isAnyFilterActive = !isFilteringDisabled && _isAnyFilterActive;
            var filterBuilder = _filterBuilder;
            Tuple<OrderProductCollection, List<int>> loadedProductsCollection = null;
            if (isFilteringDisabled)
            {
                filterBuilder = new ProductCollectionFilterBuilder();
                if (!string.IsNullOrWhiteSpace(_fulltextSearch))
                {
                    filterBuilder.FilterProductsUsingFulltext(_fulltextSearch);
                    isAnyFilterActive = true;
                }
            }
            await CustomTaskScheduler.Schedule(() =>
            {
                loadedProductsCollection = LoadProductCollectionIfNecessary(filterBuilder, _productSorting);
                var allOrderedProductIds = GetOrderedProductsIds(loadedProductsCollection.Item1, _productSorting);
                
                // With filtering disabled, all ordered ids are kept unfiltered.
                orderedProductIdsMatchesFilter = !isFilteringDisabled ? GetOrderedProductsIdMatchesTypeAndValidationFilters(allOrderedProductIds) : allOrderedProductIds.Select(x => new OrderProductsKey(x)).ToList();
            });

            if (OrderMode.IsQuickOrderModeEnabled)
            {
                var orderItemFilter = new OrderItemCollectionFilterBuilder();
                orderItemFilter.FilerOnlyOrdered();
                var result = await PrepareProductIdsForQuickOrderAsync(new List<(List<OrderProductsKey> productIds, OrderItemCollectionFilterBuilder filter)>
                {
                    (loadedProductsCollection.Item2.Select(x => new OrderProductsKey(x)).ToList(), null),
                    (orderedProductIdsMatchesFilter, orderItemFilter)
                });
                var productIds = result[0];
                var itemProductIds = result[1];
                _orderedProducts = new QuickOrderProductListPresenter(loadedProductsCollection.Item1, this, isAnyFilterActive, itemProductIds, productIds, OrderProductListPresenterType.Ordered);
                _orderedProducts.OrderedProductsChanged += HandleOrderProductListPresenterOrderedProductsChanged;
            }
            else
            {
                _orderedProducts = new StandardOrderProductListPresenter(loadedProductsCollection.Item1, this, isAnyFilterActive, orderedProductIdsMatchesFilter?.Select(x => x.ProductInternalId.ToString()).ToList(), loadedProductsCollection.Item2.Select(x => x.ToString()).ToList(), OrderProductListPresenterType.Ordered);
                _orderedProducts.OrderedProductsChanged += HandleOrderProductListPresenterOrderedProductsChanged;
            }

            return _orderedProducts;
        }
        #endregion
    }
}
