/*
 * Internal helpers for an editable order draft, linking application-layer wrappers to the
 * business-layer draft held in _orderDraft. Header setters share one pattern: compare the current
 * business value with the new wrapper through _valueComparer, write the unwrapped value, cache the
 * wrapper, and report whether anything changed. Work that touches business objects runs inside
 * CustomTaskScheduler.Schedule. Events for UI-bound presenters are posted through
 * ApplicationSessionContext, while the protected On* raisers fire on the calling thread. The
 * _actualOrderItems dictionary, keyed by order item internal id, is shared by item creation,
 * removal, lookup and per-product validation refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Documents.Orders;
using Customer = Ixritec.ApplicationLayer.Customers.Customer;
using Budget = Ixritec.ApplicationLayer.Budgets.Budget;
using BudgetSpending = Ixritec.ApplicationLayer.Budgets.BudgetSpending;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public partial class EditableOrderDraft : Order, IDisposable
    {
        #region Intern
        /// <summary>
        /// Looks up the live wrapper for an order item by its internal id and returns its
        /// business-layer item. Returns null when the dictionary has not been created or holds no
        /// entry for that id.
        /// </summary>
        internal Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem GetActualEditableOrderItem(int orderItemInternalId)
        {
            Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem result = null;
            if (_actualOrderItems != null
                && _actualOrderItems.ContainsKey(orderItemInternalId))
            {
                result = _actualOrderItems[orderItemInternalId].BlEditableOrderItem;
            }
            return result;
        }

        /// <summary>
        /// Creates business-layer order rows from the given data, wraps each as an
        /// EditableStandardOrderItem and returns the wrappers in the order AddNewOrderRows yields
        /// them. The input objects are changed here: any entry without a package gets one filled in
        /// before the rows are added.
        /// </summary>
        internal async Task<List<EditableStandardOrderItem>> CreateNewEditableOrderItemsAsync(IEnumerable<EditableOrderItemCreatingData> orderItemDatas)
        {
            List<EditableStandardOrderItem> result = new List<EditableStandardOrderItem>();
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    foreach (var data in orderItemDatas)
                    {
                        // A missing package is chosen in two steps: the configured unit of
                        // measurement for the product, else the first package the product's full
                        // package collection loads. If neither exists, Package stays null.
                        if (data.Package == null)
                        {
                            ProductPackage unitOfMeasurement = this.Configuration.GetUnitOfMeasurement(data.Product);
                            if (unitOfMeasurement != null)
                            {
                                data.Package = unitOfMeasurement.BlProductPackage;
                            }
                            else
                            {
                                var collection = data.Product.GetAllPackages();
                                collection.LoadItems();
                                var productPackage = collection.FirstOrDefault();
                                data.Package = productPackage != null ? productPackage : (Ixritec.BusinessLayer.Products.ProductPackage)null;
                            }
                        }
                    }
                    // The row collection is loaded before new rows are appended, so
                    // AddNewOrderRows always works on the full existing item set.
                    if (!_orderDraft.OrderItems.IsLoaded)
                    {
                        _orderDraft.OrderItems.LoadItems();
                    }
                    foreach (var item in _orderDraft.OrderItems.AddNewOrderRows(orderItemDatas))
                    {
                        var item2 = (EditableStandardOrderItem)EditableOrderItem.Create(item, this, GetEditableOrderDraftConfiguration());
                        result.Add(item2);
                        // Every created wrapper is queued for disposal, even one whose id is
                        // already in _actualOrderItems.
                        _orderItemsToDispose.Add(item2);
                        // An id that is already tracked keeps its existing wrapper, and no
                        // OrderItemChanged event is raised for it.
                        if (!_actualOrderItems.ContainsKey(item.OrderItemInternalId))
                        {
                            _actualOrderItems.Add(item.OrderItemInternalId, item2);
                            this.OnOrderItemChanged(item2);
                        }
                    }
                });
            // Runs after the scheduled block has completed, so all new rows exist before this
            // call.
            RefreshExternalPricingSuccessfullyFinished();
            return result;
        }

        /// <summary>
        /// Copies header values from imported data onto the draft through the public async setters.
        /// A field is applied only when it carries a value: null references, null nullables and
        /// null or whitespace-only strings leave the current draft value as it is. A null argument
        /// does nothing.
        /// </summary>
        internal async Task FillFieldsFromImportAsync(EditableOrderHeaderCreatingData orderHeaderCreatingData)
        {
            if (orderHeaderCreatingData != null)
            {
                if (orderHeaderCreatingData.Wholesaler != null)
                {
                    await this.SetWholesalerAsync(new Customer(orderHeaderCreatingData.Wholesaler));
                }
                if (orderHeaderCreatingData.DeliveryDate.HasValue)
                {
                    await this.SetDeliveryDateAsync(orderHeaderCreatingData.DeliveryDate);
                }
                if (!string.IsNullOrWhiteSpace(orderHeaderCreatingData.DeliveryRemark))
                {
                    await this.SetDeliveryRemarkAsync(orderHeaderCreatingData.DeliveryRemark);
                }
                if (orderHeaderCreatingData.BillTo != null)
                {
                    await this.SetBillToAsync(new Customer(orderHeaderCreatingData.BillTo));
                }
                if (orderHeaderCreatingData.ShipTo != null)
                {
                    await this.SetShipToAsync(new Customer(orderHeaderCreatingData.ShipTo));
                }
                if (orderHeaderCreatingData.Payer != null)
                {
                    await this.SetPayerAsync(new Customer(orderHeaderCreatingData.Payer));
                }
                if (!string.IsNullOrWhiteSpace(orderHeaderCreatingData.CustomerPONumber))
                {
                    await this.SetOrderPONumberAsync(orderHeaderCreatingData.CustomerPONumber);
                }
                if (!string.IsNullOrWhiteSpace(orderHeaderCreatingData.TextReserved))
                {
                    await this.SetTextFieldAsync(orderHeaderCreatingData.TextReserved);
                }
                if (orderHeaderCreatingData.IntegerReserved.HasValue)
                {
                    await this.SetIntegerFieldAsync(orderHeaderCreatingData.IntegerReserved);
                }
                if (orderHeaderCreatingData.DecimalReserved.HasValue)
                {
                    await this.SetDecimalFieldAsync(orderHeaderCreatingData.DecimalReserved);
                }
                if (!string.IsNullOrWhiteSpace(orderHeaderCreatingData.Note))
                {
                    await this.SetNoteAsync(orderHeaderCreatingData.Note);
                }
                // Recipients are replaced as a whole, and only when the import lists at least one;
                // an empty or null list keeps the current recipients.
                if (orderHeaderCreatingData.NotificationRecipients != null && orderHeaderCreatingData.NotificationRecipients.Any())
                {
                    var recipients = await GetRecipientsAsync();

                    if (recipients.Count > 0)
                    {
                        // Removal goes over a copied list so that removing recipients does not
                        // alter the sequence being enumerated.
                        var recipientsList = recipients.ToList();
                        foreach (var recipient in recipientsList)
                        {
                            await RemoveOrderMailNotificationRecipientAsync(recipient);
                        }
                    }

                    foreach (string notificationRecipient in orderHeaderCreatingData.NotificationRecipients)
                    {
                        await this.AddOrderMailNotificationRecipientAsync(notificationRecipient);
                    }
                }
            }
        }

        /// <summary>
        /// Removes an item from the business draft, disposes and untracks its wrapper, then
        /// refreshes validation of the remaining items for the same product when the removed item
        /// had per-product validation.
        /// </summary>
        internal async Task RemoveOrderItemAsync(EditableOrderItem editableOrderItem)
        {
            // Read before the removal, because the wrapper is disposed in the scheduled block
            // below.
            bool refreshItemsForSameProduct = editableOrderItem.ContainsPerProductValidation();
            await CustomTaskScheduler.Schedule(() =>
                {
                    _orderDraft.OrderItems.RemoveOrderRow(editableOrderItem.BlEditableOrderItem);
                    // An item with no entry in _actualOrderItems is still removed from the
                    // business draft, but no dispose or OrderItemChanged event follows.
                    if (_actualOrderItems.ContainsKey(editableOrderItem.OrderItemInternalId))
                    {
                        var actualOrderItem = _actualOrderItems[editableOrderItem.OrderItemInternalId];
                        actualOrderItem.Dispose();
                        _actualOrderItems.Remove(editableOrderItem.OrderItemInternalId);
                        this.OnOrderItemChanged(actualOrderItem);
                    }
                });

            if (refreshItemsForSameProduct)
            {
                if (editableOrderItem.BlEditableOrderItem.ProductInternalId != null)
                {
                    // Waits for internal pricing before revalidating the sibling items for the
                    // same product.
                    await WaitForInternalPricingFinishedAsync();
                    await CustomTaskScheduler.Schedule(
                        () =>
                        {
                            RefreshOrderItemsValidationsForProduct(editableOrderItem);
                        });
                }
            }
        }

        /// <summary>
        /// Disposes and drops the available, ordered and source product presenters, then raises
        /// AvailableProductsChanged, OrderedProductsChanged and SourceProductsChanged in that
        /// order. Handlers are detached from the available and source presenters before disposal,
        /// so a disposed presenter can no longer call back into this draft.
        /// </summary>
        internal void RaiseProductsChangedEvents()
        {
            if (_availableProducts != null)
            {
                _availableProducts.OrderedProductsChanged -= this.HandleOrderProductListPresenterOrderedProductsChanged;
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
                _sourceProducts.OrderedProductsChanged -= this.HandleOrderProductListPresenterOrderedProductsChanged;
                _sourceProducts.Dispose();
            }
            _sourceProducts = null;
            // The delegate is copied to a local before posting, so the queued UI call uses the
            // subscribers present at this moment.
            EventHandler handlerAvailableProductsChanged = this.AvailableProductsChanged;
            if (handlerAvailableProductsChanged != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(
                    () => handlerAvailableProductsChanged(this, EventArgs.Empty));
            }
            // By now _orderedProducts is already null, so this call only posts
            // OrderedProductsChanged.
            this.RaiseOrderedProductsChangedEvents();
            EventHandler handlerSourceProductsChanged = this.SourceProductsChanged;
            if (handlerSourceProductsChanged != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(
                    () => handlerSourceProductsChanged(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Disposes and drops only the ordered-products presenter, then posts
        /// OrderedProductsChanged to the UI context when it has subscribers.
        /// </summary>
        internal void RaiseOrderedProductsChangedEvents()
        {
            if (_orderedProducts != null)
            {
                _orderedProducts.Dispose();
            }
            _orderedProducts = null;
            EventHandler handlerOrderedProductsChanged = this.OrderedProductsChanged;
            if (handlerOrderedProductsChanged != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(
                    () => handlerOrderedProductsChanged(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Posts AppliedCampaignChanged with the given campaign to the UI context; the campaign may
        /// be null, as it is passed on unchecked.
        /// </summary>
        internal void RaiseAppliedCampaignChangedEvent(Campaign campaign)
        {
            EventHandler<Campaign> handler = this.AppliedCampaignChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(
                    () => handler(this, campaign));
            }
        }

        /// <summary>
        /// Revalidates the business draft and raises change events. Nothing happens while pricing
        /// is running, and _orderValidationResult then keeps its older value.
        /// </summary>
        internal void RefreshValidation()
        {
            if (!_orderDraft.IsPricingRunning)
            {
                var newOrderValidationResult = _orderDraft.Validate(false);
                // Both events fire on the first run, when no earlier result exists, and whenever
                // the derived validation status differs from the stored one.
                if (_orderValidationResult == null
                    || ValidationResultToValidationStatus(_orderValidationResult) != ValidationResultToValidationStatus(newOrderValidationResult))
                {
                    this.RaiseValidationStatusChangedEvent();
                    this.RaiseFailedValidationsChangedEvent();
                }
                else
                {
                    // The status is unchanged here, but SetDeliveryDate has flagged a switch
                    // between no date and some date, so both events are forced once and the flag
                    // is cleared.
                    if (_nullValueInDeliveryDateChanged)
                    {
                        _nullValueInDeliveryDateChanged = false;
                        this.RaiseValidationStatusChangedEvent();
                        this.RaiseFailedValidationsChangedEvent();
                    }
                    else if (this.FailedValidationsResultWasChanged(newOrderValidationResult))
                    {
                        this.RaiseFailedValidationsChangedEvent();
                    }
                }
                // Stored on every run that was not skipped, so the next comparison is made against
                // this result.
                _orderValidationResult = newOrderValidationResult;
            }
        }

        /// <summary>
        /// Does both draft-level and item-level revalidation, only while automatic validation is
        /// on.
        /// </summary>
        internal void RefreshAutomaticValidationIfNeeded()
        {
            if (_automaticValidation)
            {
                this.RefreshValidation();
                this.RefreshItemsValidation();
            }
        }

        /// <summary>
        /// Sets the bill-to party on the business draft and returns true when the value differed. A
        /// Customer or OneTimeCustomer is unwrapped to its business object, and null clears the
        /// field. For any other info type the business value is left untouched, but the wrapper is
        /// still cached and true is returned.
        /// </summary>
        internal bool SetBillTo(ICustomerInfo billTo)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.BillTo, billTo))
            {
                if (billTo != null)
                {
                    if (billTo.Type == CustomerInfoType.Customer)
                    {
                        _orderDraft.BillTo = ((Customer)billTo).BlCustomer;
                    }
                    else if (billTo.Type == CustomerInfoType.OneTimeCustomer)
                    {
                        _orderDraft.BillTo = ((OneTimeCustomer)billTo).BlOneTimeCustomer;
                    }
                }
                else
                {
                    _orderDraft.BillTo = null;
                }
                changed = true;
                // The wrapper is cached and marked loaded, so it now stands for the current
                // bill-to value of this draft.
                _billTo = billTo;
                _billToIsLoaded = true;
            }
            return changed;
        }

        /// <summary>
        /// Sets the ship-to party the same way as SetBillTo: compare, unwrap by customer info type,
        /// or clear on null, then cache the wrapper and return whether it changed.
        /// </summary>
        internal bool SetShipTo(ICustomerInfo shipTo)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.ShipTo, shipTo))
            {
                if (shipTo != null)
                {
                    if (shipTo.Type == CustomerInfoType.Customer)
                    {
                        _orderDraft.ShipTo = ((Customer)shipTo).BlCustomer;
                    }
                    else if (shipTo.Type == CustomerInfoType.OneTimeCustomer)
                    {
                        _orderDraft.ShipTo = ((OneTimeCustomer)shipTo).BlOneTimeCustomer;
                    }
                }
                else
                {
                    _orderDraft.ShipTo = null;
                }
                changed = true;
                _shipTo = shipTo;
                _shipToIsLoaded = true;
            }
            return changed;
        }

        /// <summary>
        /// Sets the payer the same way as SetBillTo, including the case where an info type other
        /// than the two handled ones still caches the wrapper and returns true.
        /// </summary>
        internal bool SetPayer(ICustomerInfo payer)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.Payer, payer))
            {
                if (payer != null)
                {
                    if (payer.Type == CustomerInfoType.Customer)
                    {
                        _orderDraft.Payer = ((Customer)payer).BlCustomer;
                    }
                    else if (payer.Type == CustomerInfoType.OneTimeCustomer)
                    {
                        _orderDraft.Payer = ((OneTimeCustomer)payer).BlOneTimeCustomer;
                    }
                }
                else
                {
                    _orderDraft.Payer = null;
                }
                changed = true;
                _payer = payer;
                _payerIsLoaded = true;
            }
            return changed;
        }

        /// <summary>
        /// Stores the business item of the first codelist value, or null, and caches the wrapper.
        /// Returns false when _valueComparer finds the values equal. The next five setters repeat
        /// this pattern for codelists 2 to 6.
        /// </summary>
        internal bool SetCodelist1Value(CodelistItem codelistItem1)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.Codelist1Value, codelistItem1))
            {
                _orderDraft.Codelist1Value = codelistItem1 != null ? codelistItem1.BlCodelistItem : null;
                changed = true;
                _codelistItem1 = codelistItem1;
                _codelistItem1IsLoaded = true;
            }
            return changed;
        }

        internal bool SetCodelist2Value(CodelistItem codelistItem2)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.Codelist2Value, codelistItem2))
            {
                _orderDraft.Codelist2Value = codelistItem2 != null ? codelistItem2.BlCodelistItem : null;
                changed = true;
                _codelistItem2 = codelistItem2;
                _codelistItem2IsLoaded = true;
            }
            return changed;
        }

        internal bool SetCodelist3Value(CodelistItem codelistItem3)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.Codelist3Value, codelistItem3))
            {
                _orderDraft.Codelist3Value = codelistItem3 != null ? codelistItem3.BlCodelistItem : null;
                changed = true;
                _codelistItem3 = codelistItem3;
                _codelistItem3IsLoaded = true;
            }
            return changed;
        }

        internal bool SetCodelist4Value(CodelistItem codelistItem4)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.Codelist4Value, codelistItem4))
            {
                _orderDraft.Codelist4Value = codelistItem4 != null ? codelistItem4.BlCodelistItem : null;
                changed = true;
                _codelistItem4 = codelistItem4;
                _codelistItem4IsLoaded = true;
            }
            return changed;
        }

        internal bool SetCodelist5Value(CodelistItem codelistItem5)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.Codelist5Value, codelistItem5))
            {
                _orderDraft.Codelist5Value = codelistItem5 != null ? codelistItem5.BlCodelistItem : null;
                changed = true;
                _codelistItem5 = codelistItem5;
                _codelistItem5IsLoaded = true;
            }
            return changed;
        }

        internal bool SetCodelist6Value(CodelistItem codelistItem6)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.Codelist6Value, codelistItem6))
            {
                _orderDraft.Codelist6Value = codelistItem6 != null ? codelistItem6.BlCodelistItem : null;
                changed = true;
                _codelistItem6 = codelistItem6;
                _codelistItem6IsLoaded = true;
            }
            return changed;
        }

        /// <summary>
        /// Returns false with no change when the payment term is not editable, whatever value is
        /// passed.
        /// </summary>
        internal bool SetPaymentTerm(PaymentTerm paymentTerm)
        {
            bool changed = false;
            if (this.IsPaymentTermEditable && !_valueComparer.Equals(_orderDraft.PaymentTerm, paymentTerm))
            {
                _orderDraft.PaymentTerm = paymentTerm != null ? paymentTerm.BlPaymentTerm : null;
                changed = true;
                _paymentTerm = paymentTerm;
                _paymentTermIsLoaded = true;
            }
            return changed;
        }

        /// <summary>
        /// Sets the delivery date and refreshes products that depend on it. Returns false when the
        /// comparer finds the dates equal.
        /// </summary>
        internal bool SetDeliveryDate(DateTime? deliveryDate)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.DeliveryDate, deliveryDate))
            {
                // True only when exactly one of the old and new dates is null, for example null
                // changed to a date or a date cleared to null. RefreshValidation reads and clears
                // this flag.
                if ((!_orderDraft.DeliveryDate.HasValue && deliveryDate.HasValue)
                    || (_orderDraft.DeliveryDate.HasValue && !deliveryDate.HasValue))
                {
                    _nullValueInDeliveryDateChanged = true;
                }
                _orderDraft.DeliveryDate = deliveryDate;
                // Runs after the new date is stored on the draft, so the product update sees the
                // new date.
                this.UpdateProductsAfterDeliveryDateChanged();
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Refreshes the product collection filter and rebuilds the product presenters, only when a
        /// wholesaler listing filter exists and is active.
        /// </summary>
        internal async Task RaiseProductsChangedForWholesalerListingFilterAsync()
        {
            if (_wholesalerListingProductFilter != null
                && _wholesalerListingProductFilter.IsActive)
            {
                await this.RefreshProductCollectionFilter();
                this.RaiseProductsChangedEvents();
            }
        }

        // returns a bool that indicates if products presnetd to user were changed
        internal async Task<bool> ResetCampaignFilterAsync()
        {
            // Resets the campaign filter's available items and reports the outcome. The return
            // value is true only when the filter value itself changed and the product presenters
            // were rebuilt.
            ResetCampaignProductFilterResult resetResult;
            bool raiseProductsChanged = false;
            if (_campaignProductFilter != null)
            {
                // Assigned inside the scheduled lambda and read only after the await has
                // completed.
                resetResult = null;
                await CustomTaskScheduler.Schedule(
                    () => resetResult = _campaignProductFilter.ResetAvaliableItems()
                );
                if (resetResult.IsFilterValueChanged)
                {
                    raiseProductsChanged = true;
                    await this.RefreshProductCollectionFilter();
                    this.RaiseProductsChangedEvents();
                }
                // When the campaign filter gains items after having none, subscribers are told it
                // was added at its stored index. When it loses all items, they are told it was
                // removed from that index.
                if (resetResult.AvailableItemsResetStatus == CampaignProductFilterAvailableItemsResetStatus.ChangedFromEmpty)
                {
                    EventHandler<CollectionItemAddEventArgs<OrderProductFilterBase>> handler = this.OrderProductFilterAdded;
                    if (handler != null)
                    {
                        ApplicationSessionContext.Instance.PostInUiContext(
                            () => handler(this, new CollectionItemAddEventArgs<OrderProductFilterBase>(_campaignProductFilter, _campaignFilterProductFilterIndex)));
                    }
                }
                else if (resetResult.AvailableItemsResetStatus == CampaignProductFilterAvailableItemsResetStatus.ChangedToEmpty)
                {
                    EventHandler<CollectionItemRemoveEventArgs<OrderProductFilterBase>> handler = this.OrderProductFilterRemoved;
                    if (handler != null)
                    {
                        ApplicationSessionContext.Instance.PostInUiContext(
                            () => handler(this, new CollectionItemRemoveEventArgs<OrderProductFilterBase>(_campaignProductFilter, _campaignFilterProductFilterIndex)));
                    }
                }
            }
            return raiseProductsChanged;
        }

        /// <summary>
        /// Passes a campaign item change to the product presenter for this product, trying the
        /// ordered products before the available ones. Presenters are keyed by the id as text, so
        /// id 42 is looked up under "42".
        /// </summary>
        internal async Task CampaigOrderItemsChangedForProduct(int productInternalId)
        {
            string productInternalIdString = productInternalId.ToString();
            if (_orderedProducts != null
                && _orderedProducts.OrderProducts.ContainsKey(productInternalIdString)
                && _orderedProducts.OrderProducts[productInternalIdString] != null)
            {
                await _orderedProducts.OrderProducts[productInternalIdString].HandleCampaignOrderItemsChanged();
            }
            else if (_availableProducts != null
                && _availableProducts.OrderProducts.ContainsKey(productInternalIdString))
            {
                var orderProduct = _availableProducts.OrderProducts[productInternalIdString];
                if (orderProduct != null)
                {
                    await orderProduct.HandleCampaignOrderItemsChanged();
                }
            }
        }

        /// <summary>
        /// Stores the remark and returns true only when _valueComparer finds it different. The next
        /// four setters follow the same plain assign-and-report pattern.
        /// </summary>
        internal bool SetDeliveryRemark(string deliveryRemark)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.DeliveryRemark, deliveryRemark))
            {
                _orderDraft.DeliveryRemark = deliveryRemark;
                changed = true;
            }
            return changed;
        }

        internal bool SetOrderPONumber(string orderPONumber)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.OrderPONumber, orderPONumber))
            {
                _orderDraft.OrderPONumber = orderPONumber;
                changed = true;
            }
            return changed;
        }

        internal bool SetTextField(string textField)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.TextField, textField))
            {
                _orderDraft.TextField = textField;
                changed = true;
            }
            return changed;
        }

        internal bool SetIntegerField(int? integerField)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.IntegerField, integerField))
            {
                _orderDraft.IntegerField = integerField;
                changed = true;
            }
            return changed;
        }

        internal bool SetDecimalField(decimal? decimalField)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.DecimalField, decimalField))
            {
                _orderDraft.DecimalField = decimalField;
                changed = true;
            }
            return changed;
        }

        internal bool SetNote(string note)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.Note, note))
            {
                _orderDraft.Note = note;
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Drops the reference to the draft-created action; the action itself is not run here.
        /// </summary>
        internal override void FreeUpOrderDraftCreatedAction()
        {
            _orderDraftCreated = null;
        }

        /// <summary>
        /// Loads the current user's budgets, limited to budgets that are valid, spendable, tied to
        /// the draft's sales team and usable for the draft's customer. LoadItems runs on the
        /// collection that currentUser.Budgets returns, and that same collection is returned.
        /// </summary>
        internal BudgetCollection GetAvailableBlBudgets()
        {
            var currentUser = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            var filterBuilder = new BudgetCollectionFilterBuilder();
            filterBuilder.FitlerValidBudgets();
            filterBuilder.FitlerSpendableBudgets();
            filterBuilder.FilterBudgetsWithSalesteam(BlOrderDraft.SalesTeam);
            filterBuilder.FilterBudgetsForCustomer(BlOrderDraft.Customer);
            var availableBudgets = currentUser.Budgets;
            availableBudgets.LoadItems(filterBuilder);
            return availableBudgets;
        }

        /// <summary>
        /// Sets or clears the one-time customer on the business draft and caches the wrapper,
        /// returning whether the value changed.
        /// </summary>
        internal bool SetOneTimeCustomer(OneTimeCustomer oneTimeCustomer)
        {
            bool changed = false;
            if (!_valueComparer.Equals(_orderDraft.OneTimeCustomer, oneTimeCustomer))
            {
                if (oneTimeCustomer != null)
                {
                    _orderDraft.OneTimeCustomer = oneTimeCustomer.BlOneTimeCustomer;
                }
                else
                {
                    _orderDraft.OneTimeCustomer = null;
                }
                changed = true;
                _oneTimeCustomer = oneTimeCustomer;
                _oneTimeCustomerIsLoaded = true;
            }
            return changed;
        }

        /// <summary>
        /// Fetches the configured filter definitions first, then turns them into this draft's
        /// filter presenter collection.
        /// </summary>
        internal async Task<CollectionPresenter<OrderProductFilterBase>> GetAvailableProductFiltersFromConfigurationAsync()
        {
            var filters = await Configuration.GetAvailableProductFiltersAsync();
            return await this.GetAvailableProductFiltersInternAsync(filters);
        }

        /// <summary>
        /// Revalidates every tracked item that has the same product as the caller, leaving out the
        /// caller itself by internal id. A caller with no product id changes nothing.
        /// </summary>
        internal void RefreshOrderItemsValidationsForProduct(EditableOrderItem caller)
        {
            if (caller.BlEditableOrderItem.ProductInternalId != null)
            {
                int productId = caller.BlEditableOrderItem.ProductInternalId.Value;
                foreach (var orderItem in _actualOrderItems.Values)
                {
                    if (orderItem.BlEditableOrderItem.ProductInternalId == productId
                        && orderItem.OrderItemInternalId != caller.OrderItemInternalId)
                    {
                        orderItem.RefreshValidation(false);
                    }
                }
            }
        }

        /// <summary>
        /// Raised on the calling thread, unlike the Raise* methods above, which post to the UI
        /// context.
        /// </summary>
        protected virtual void OnTotalValuesChanged()
        {
            EventHandler handler = this.TotalValuesChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnApplicableManualDiscountsChanged()
        {
            EventHandler handler = this.ApplicableManualDiscountsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnOrderItemChanged(EditableOrderItem e)
        {
            EventHandler<EditableOrderItem> handler = this.OrderItemChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The added recipient is always reported at index 0.
        /// </summary>
        protected virtual void OnOrderMailNotificationRecipientAdded(OrderMailNotificationRecipient recipient) => OrderMailNotificationRecipientAdded?.Invoke(this, new CollectionItemAddEventArgs<OrderMailNotificationRecipient>(recipient, 0));

        protected virtual void OnOrderMailNotificationRecipientRemoved(OrderMailNotificationRecipient recipient, int oldIndex) => OrderMailNotificationRecipientRemoved?.Invoke(this, new CollectionItemRemoveEventArgs<OrderMailNotificationRecipient>(recipient, oldIndex));
        /// <summary>
        /// Sums the draft's budget spendings per budget and builds one BudgetSpending for each
        /// budget. Amounts of the same budget are added together, and spending counts as allowed
        /// only if every entry for that budget allows it. Grouping depends on how Budget instances
        /// compare as dictionary keys.
        /// </summary>
        internal async Task<BudgetSpendingCollectionPresenter> GetBudgetSpendingsAsync(bool ignoredSecondaryTerritoryUserAllowance)
        {
            Dictionary<Budget, decimal> budgets = new Dictionary<Budget, decimal>();
            Dictionary<Budget, bool> allowSpendingBudgets = new Dictionary<Budget, bool>();
            decimal sumAmount = default(decimal);
            List<BudgetSpending> spendingsList = new List<BudgetSpending>();
            await CustomTaskScheduler.Schedule(() =>
            {
                BudgetSpendingCollection budgetSpendings = _orderDraft.GetBudgetSpendings(ignoredSecondaryTerritoryUserAllowance);
                budgetSpendings.LoadItems();
                foreach (var spending in budgetSpendings)
                {
                    Budget budget = Budget.Create(spending.Budget);
                    if (budgets.ContainsKey(budget))
                    {
                        budgets[budget] += spending.Amount;
                        allowSpendingBudgets[budget] &= spending.IsSpendingAllowed;
                    }
                    else
                    {
                        budgets.Add(budget, spending.Amount);
                        allowSpendingBudgets.Add(budget, spending.IsSpendingAllowed);
                    }
                }
                sumAmount = budgets.Values.Sum();
                // The overspend per budget is TotalSpending + TotalCommitment + this order's
                // amount - TotalAmount - the amount the draft originally spent on that budget. For
                // example, 600 + 200 + 300 - 1000 - 100 gives 0. The last argument is true when
                // spending is not allowed.
                spendingsList = budgets.Select(x => BudgetSpending.Create(
                    x.Key,
                    x.Value,
                    x.Key.TotalSpending + x.Key.TotalCommitment + x.Value - x.Key.TotalAmount - _orderDraft.GetOriginalTotalSpentAmount(x.Key.BlBudget),
                    !allowSpendingBudgets[x.Key])
                    ).ToList();
            });
            // The presenter gets the list, the sum of all overspend values, and the total amount
            // across budgets.
            return new BudgetSpendingCollectionPresenter(spendingsList, spendingsList.Sum(x => x.OverSpend), sumAmount);
        }
        #endregion

        /// <summary>
        /// Runs RefreshValidation when no result has been stored yet or when AutomaticValidation is
        /// false.
        /// </summary>
        private void RefreshValidationIfNeeded()
        {
            if (_orderValidationResult == null || !this.AutomaticValidation)
            {
                this.RefreshValidation();
            }
        }
    }
}
