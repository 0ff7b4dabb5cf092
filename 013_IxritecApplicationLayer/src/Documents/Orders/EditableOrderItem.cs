/*
 * Wraps a business-layer editable order item for the presentation layer. Most reads run inside
 * CustomTaskScheduler.Schedule and come back as presenter objects, while business-layer changes
 * return as events, some posted to the UI context and some raised directly. A static factory picks
 * the rejected, standard or campaign subclass from the item's type and rejected quantity. The item
 * caches its last validation result, and RefreshValidation compares a fresh result against it to
 * decide which events to post. It shares its draft for pricing state, price-change notifications
 * and quota refreshes across items, and Dispose detaches the handlers that construction and the
 * getters attach.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo;
using AppliedDiscount = Ixritec.ApplicationLayer.Documents.Orders.AppliedDiscount;
using ApplicableManualDiscount = Ixritec.ApplicationLayer.Documents.Orders.ApplicableManualDiscount;
using BlEditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;
using BlOrderItemValidationResult = Ixritec.BusinessLayer.Documents.Orders.OrderItemValidationResult;
using BlOrderItemProductQuotaValidationResult = Ixritec.BusinessLayer.Documents.Orders.OrderItemProductQuotaValidationResult;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;
using AppliedDiscountFactory = Ixritec.ApplicationLayer.Documents.Orders.Data.AppliedDiscountFactory;

// ReSharper disable PossibleMultipleEnumeration

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Abstract base for one editable order line; subclasses supply ItemType and the historical
    /// order data and quantity used by GetOrderTrendAsync.
    /// </summary>
    public abstract class EditableOrderItem : IProductInformationData
    {
        #region Private fields

        /// <summary>
        /// Turns business-layer applied discounts into presenter objects in
        /// GetAppliedDiscountsAsync.
        /// </summary>
        private readonly AppliedDiscountFactory _appliedDiscountFactory;
        /// <summary>
        /// Turns business-layer manual discounts into presenter objects when the manual discount
        /// collection reports a Reset.
        /// </summary>
        private readonly ApplicableManualDiscountFactory _applicableManualDiscountFactory;
        private readonly EditableOrderDraft _editableOrderDraft;
        /// <summary>
        /// Last validation result, null until RefreshValidation first runs with pricing idle; while
        /// null, GetValidationStatusAsync reports IsValid.
        /// </summary>
        private OrderItemValidation _orderItemValidationResult;
        /// <summary>
        /// Business-layer item every read goes through; it can be replaced through the
        /// BlEditableOrderItem setter.
        /// </summary>
        private BlEditableOrderItem _editableOrderItem;
        /// <summary>
        /// Created lazily from the draft by SetOrderConfiguration the first time it is needed, then
        /// reused.
        /// </summary>
        private OrderConfiguration _orderConfiguration;
        /// <summary>
        /// Kept so its FieldsSaved handler can be detached when a new presenter is fetched or on
        /// Dispose.
        /// </summary>
        private EditableFieldsPresenter _editableFieldsPresenter;
        private bool _isDispose;

        /// <summary>
        /// Obsahuje aktuálně nastavené obecné slevy.
        /// Pro editační mode.
        /// </summary>
        private CollectionPresenter<ApplicableManualDiscount> _applicableManualDiscounts;

        /// <summary>
        /// Cached quantity change status, set by InitChangeStatus and updated only by
        /// CheckIfChangeStatusChangedAsync; SetChangeReasonAsync checks reasons against this cached
        /// value.
        /// </summary>
        private OrderRowQtyChangeStatus _changeStatus;

        #endregion

        #region Constructors

        /// <summary>
        /// The draft must not be null here, because HookEvents and InitChangeStatus both
        /// dereference its BlOrderDraft.
        /// </summary>
        internal EditableOrderItem(BlEditableOrderItem editableOrderItem, EditableOrderDraft editableOrderDraft, OrderConfiguration orderConfiguration)
        {
            _editableOrderItem = editableOrderItem;
            _editableOrderDraft = editableOrderDraft;
            _orderConfiguration = orderConfiguration;
            // Subscribes to the draft-wide price change event; the handler filters by
            // OrderItemInternalId, so every item hears every item's price changes.
            HookEvents();
            _appliedDiscountFactory = new AppliedDiscountFactory();
            _applicableManualDiscountFactory = new ApplicableManualDiscountFactory();
            _isDispose = false;
            InitChangeStatus(editableOrderItem);
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// Chooses the subclass. A rejected quantity always wins: an item with RejectedQuantity set
        /// becomes a rejected item whatever its type. Otherwise a missing type or the Standard type
        /// gives a standard item, and any other type gives a campaign item.
        /// </summary>
        internal static EditableOrderItem Create(BlEditableOrderItem editableOrderItem, EditableOrderDraft editableOrderDraft, OrderConfiguration orderConfiguration)
        {
            EditableOrderItem orderItem;

            // A null Type counts as standard, so items without a type still get
            // EditableStandardOrderItem unless they carry a rejected quantity.
            if (editableOrderItem.Type == null || editableOrderItem.Type.Type.Equals(OrderItemTypeType.Standard))
            {
                // Same rejected check as in the campaign branch; only the non-rejected outcome
                // differs between the two branches.
                if (editableOrderItem.RejectedQuantity.HasValue)
                {
                    orderItem = new EditableRejectedOrderItem(editableOrderItem, editableOrderDraft, orderConfiguration);
                }
                else
                {
                    orderItem = new EditableStandardOrderItem(editableOrderItem, editableOrderDraft, orderConfiguration);
                }
            }
            else
            {
                // Non-standard types, such as campaign lines, still map to the rejected subclass
                // when a rejected quantity is present.
                if (editableOrderItem.RejectedQuantity.HasValue)
                {
                    orderItem = new EditableRejectedOrderItem(editableOrderItem, editableOrderDraft, orderConfiguration);
                }
                else
                {
                    orderItem = new EditableCampaignOrderItem(editableOrderItem, editableOrderDraft, orderConfiguration);
                }
            }

            return orderItem;
        }

        #endregion

        #region Public events

        /// <summary>
        /// The validation events are posted to the UI context through ApplicationSessionContext.
        /// The value, discount and trend events are posted together by the price change handler,
        /// and QuantityUpdated is posted by UpdateQuantity. ApplicableManualDiscountsChanged is
        /// posted only via RaiseApplicableManualDiscountsChangedEvent, and ChangeStatusChanged is
        /// invoked directly.
        /// </summary>
        public event EventHandler ValidationStatusChanged;
        public event EventHandler FailedValidationsChanged;
        public event EventHandler OrderTrendChanged;
        public event EventHandler ValuesChanged;
        public event EventHandler PercentageAndAppliedDiscountsChanged;
        public event EventHandler ApplicableManualDiscountsChanged;
        public event EventHandler QuantityUpdated;
        public event EventHandler ChangeStatusChanged;

        #endregion

        #region Internal events

        /// <summary>
        /// Invoked synchronously on the calling thread, without posting to the UI context.
        /// </summary>
        internal event EventHandler QuantityChanged;
        internal event EventHandler ReservedDecimalChanged;
        internal event EventHandler ReservedIntegerChanged;
        internal event EventHandler UnitChanged;
        internal event EventHandler EditableFieldsChanged;
        internal event EventHandler<ApplicableManualDiscount> ApplicableManualDiscountValueChanged;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the vat percent which is used to calculate VATSum.
        /// </summary>
        /// <example>
        /// If value is 16.54, then VATSum is calculated like (ValueWithoutDiscounts * 16.54%)
        /// </example>
        [MaxCountOfDigits(6)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VATRate => _editableOrderItem.VATRate;

        /// <summary>
        /// Hodnota DPH
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT => _editableOrderItem.VAT;

        /// <summary>
        /// Sazba 2. DPH
        /// </summary>
        [MaxCountOfDigits(6)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT2Rate => _editableOrderItem.VAT2Rate;

        /// <summary>
        /// Hodnota 2. DPH
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT2 => _editableOrderItem.VAT2;

        /// <summary>
        /// Sazba 3. DPH
        /// </summary>
        [MaxCountOfDigits(6)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT3Rate => _editableOrderItem.VAT3Rate;

        /// <summary>
        /// Hodnota 3. DPH
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT3 => _editableOrderItem.VAT3;

        /// <summary>
        /// Returns the price (without DPH) per order items quantity.
        /// (ValueWithoutDiscountsAndVAT - Discounts)
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal ValueWithoutVAT => _editableOrderItem.ValueWithoutVAT;

        /// <summary>
        /// Returns the price (without DPH) per order items quantity.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal ValueWithoutDiscountsAndVAT => _editableOrderItem.ValueWithoutDiscountsAndVAT;

        /// <summary>
        /// Quantity of this order item.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)][MaxAllowedPropertyValue(9999999.999d)]
        public decimal Quantity => _editableOrderItem.Quantity;

        /// <summary>
        /// Největší poskytnutá sleva procentuálně
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(2)]
        public decimal? PercentageDiscount
        {
            // Computes the discount relative to the initial value without VAT and returns 0, never
            // null, when that initial value is zero or negative, so the division cannot hit zero.
            get
            {
                decimal percentageDiscount = 0;

                if (_editableOrderItem.InitialValueWithoutVAT > 0)
                {
                    // Example: initial value 200 and current value 150 gives 100 - 150 * 100 / 200
                    // = 25, rounded to two decimals as 25.00. A current value above the initial
                    // one gives a negative percentage.
                    percentageDiscount =
                        100 - _editableOrderItem.ValueWithoutVAT * 100 / _editableOrderItem.InitialValueWithoutVAT;
                    percentageDiscount = Math.Round(percentageDiscount, 2);
                }

                return percentageDiscount;
            }
        }

        /// <summary>
        /// Internal Id of order item.
        /// </summary>
        public int OrderItemInternalId => _editableOrderItem.OrderItemInternalId;

        public int SequenceNumber => _editableOrderItem.SequenceNumber;

        public int? TemplateSequenceNumber => _editableOrderItem.TemplateSequenceNumber;

        public string ProductName => _editableOrderItem.ProductName;

        public string ProductLongName => _editableOrderItem.ProductLongName;

        public OrderRowQtyChangeStatus ChangeStatus => _changeStatus;

        /// <summary>
        /// Reads through the BlEditableOrderItem property, which returns the same object as the
        /// backing field.
        /// </summary>
        public decimal? OrderedQuantity => BlEditableOrderItem.OrderedQuantity;

        #endregion

        #region Public methods

        /// <summary>
        /// Creates the product wrapper lazily and caches it; the quick order mode at the moment of
        /// the first call decides the wrapper type, and later mode changes do not recreate it.
        /// </summary>
        public async Task<OrderProduct> GetProductAsync()
        {
            if (_orderProduct == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Quick order mode builds a product tied to this item; otherwise an aggregated
                    // product is built from the product and draft only.
                    if (_editableOrderDraft.OrderMode.IsQuickOrderModeEnabled)
                    {
                        _orderProduct = OrderProductItemBase.Create(BlEditableOrderItem.Product, _editableOrderDraft, this);
                    }
                    else
                    {
                        _orderProduct = new OrderProductAggregated(BlEditableOrderItem.Product, _editableOrderDraft);
                    }

                });
            }

            return _orderProduct;
        }

        /// <summary>
        /// Returns null when no configuration can be created, that is when the draft is null.
        /// </summary>
        public async Task<CollectionPresenter<OrderProductInformation>> GetProductInformationAsync()
        {
            CollectionPresenter<OrderProductInformation> availableData = null;
            SetOrderConfiguration(_editableOrderDraft);

            if (_orderConfiguration != null)
            {
                availableData = await _orderConfiguration.GetOrderProductInformation(this);
            }

            return availableData;
        }

        /// <summary>
        /// Builds a new ProductPackage wrapper on every call; null when the business item has no
        /// unit.
        /// </summary>
        public async Task<ProductPackage> GetUnitAsync()
        {
            ProductPackage result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = _editableOrderItem.Unit != null ? new ProductPackage(_editableOrderItem.Unit) : null;
            });

            return result;
        }

        /// <summary>
        /// Refreshes validation first when needed, then maps the cached result to a status.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // While pricing runs the refresh is skipped and the status reflects the previously
                // cached result.
                if (_editableOrderDraft != null && _editableOrderDraft.BlOrderDraft.IsPricingRunning == false)
                {
                    RefreshValidationIfNeeded();
                }
            });

            // Read after the scheduled work has finished, so it sees any refresh that the
            // scheduled block made.
            return ValidationResultToValidationStatus(_orderItemValidationResult);
        }

        /// <summary>
        /// Returns the difference between the current quantity in base units and the historical
        /// quantity, or null when there is no historical quantity or no unit.
        /// </summary>
        public async Task<decimal?> GetOrderTrendAsync()
        {
            decimal? orderTrend = null;
            var historicalQuantity = await GetHistoricalQuantityAsync();

            if (historicalQuantity.HasValue)
            {
                var unit = await GetUnitAsync();

                if (unit != null)
                {
                    // Converts to base units using the package size. Example: 3 packages of 12
                    // gives 36, and a historical quantity of 30 gives a trend of 6.
                    var currentQuantity = Quantity * (decimal)unit.Qty;
                    orderTrend = currentQuantity - historicalQuantity;
                }
            }

            return orderTrend;
        }

        /// <summary>
        /// Builds the list shown to the user. All non-quota failures are converted one by one, and
        /// the quota failures are collapsed into the single most restrictive one, which is appended
        /// last. While pricing runs the list stays empty.
        /// </summary>
        public async Task<CollectionPresenter<OrderItemValidationResult>> GetFailedValidationsAsync(CultureInfo culture)
        {
            var failedValidations = new List<OrderItemValidationResult>();

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_editableOrderDraft != null && _editableOrderDraft.BlOrderDraft.IsPricingRunning == false)
                {
                    RefreshValidationIfNeeded();
                
                    // Quota failures are excluded here because several may exist and only the one
                    // with the highest ExceededQty is shown.
                    var notProductQuotaValidations = 
                        _orderItemValidationResult.FailedValidations.Where(v => v.Identification != BusinessLayer.Documents.Orders.OrderItemValidationFailure.ProductQuotaWasExceeded);
                    failedValidations.AddRange(notProductQuotaValidations.Select(x => OrderItemValidationResult.Create(x)));
                    // Null when there are no quota failures, in which case nothing is appended.
                    var productQuotaValidationResult = GetMostRestrictedProductQuotaValidation(_orderItemValidationResult.FailedValidations); 

                    if (productQuotaValidationResult != null)
                    {
                        var orderItemValidationResult = OrderItemValidationResult.Create(productQuotaValidationResult);
                        failedValidations.Add(orderItemValidationResult);
                    }                
                }
            });

            // Remembers the presented quota result so RefreshValidation can later push ExceededQty
            // changes into that same object; it becomes null when the list has no such element,
            // including while pricing runs.
            _orderItemProductQuotaValidationResult = failedValidations.OfType<OrderItemProductQuotaValidationResult>().FirstOrDefault();

            return new CollectionPresenter<OrderItemValidationResult>(failedValidations);
        }

        /// <summary>
        /// Applied discounts are only read for positive quantities; zero or negative quantity
        /// returns an empty presenter.
        /// </summary>
        public async Task<CollectionPresenter<AppliedDiscount>> GetAppliedDiscountsAsync()
        {
            var discounts = new List<AppliedDiscount>();

            if (Quantity > 0)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var blAppliedDiscounts = _editableOrderItem.AppliedDiscounts;
                    // The collection is loaded before enumeration so the select sees its items.
                    blAppliedDiscounts.LoadItems();

                    discounts.AddRange(blAppliedDiscounts.Select(_appliedDiscountFactory.Create));
                });
            }

            return new CollectionPresenter<AppliedDiscount>(discounts);
        }

        /// <summary>
        /// Returns AMD applicable for order item.
        /// </summary>
        /// <returns>List of applicable AMD.</returns>
        public async Task<CollectionPresenter<ApplicableManualDiscount>> GetApplicableManualDiscountsAsync()
        {
            // Rejected items always get a fresh empty list, and the previous list's handlers stay
            // attached until Dispose.
            if (ItemType.Type == OrderItemType.Rejected)
            {
                // Pro položky s odpadem se ruční slevy nenačítají.
                _applicableManualDiscounts = new CollectionPresenter<ApplicableManualDiscount>(new List<ApplicableManualDiscount>());
            }
            else
            {
                // Detaches from the previous discount objects before replacing them, so stale
                // objects no longer forward their changes.
                if (_applicableManualDiscounts != null)
                {
                    foreach (ApplicableManualDiscount applicableManualDiscount in _applicableManualDiscounts)
                    {
                        applicableManualDiscount.ValuesChanged -= HandleOnApplicableManualDiscountOnValuesChanged;
                    }
                }

                // Waits until the business collection reports a Reset; see
                // GetApplicableManualDiscountsInternalAsync.
                _applicableManualDiscounts =
                    await GetApplicableManualDiscountsInternalAsync();

                // Each discount's ValuesChanged is forwarded as
                // ApplicableManualDiscountValueChanged with this item as the sender.
                foreach (ApplicableManualDiscount applicableManualDiscount in _applicableManualDiscounts)
                {
                    applicableManualDiscount.ValuesChanged += HandleOnApplicableManualDiscountOnValuesChanged;
                }
            }

            return _applicableManualDiscounts;
        }

        /// <summary>
        /// Fetches a new editable fields presenter on each call and returns null when no
        /// configuration can be created.
        /// </summary>
        public async Task<EditableFieldsPresenter> GetAvailableFieldsAsync()
        {
            EditableFieldsPresenter availableData = null;

            // Unsubscribes from the old presenter first so a replaced presenter no longer raises
            // EditableFieldsChanged for this item.
            if (_editableFieldsPresenter != null)
            {
                _editableFieldsPresenter.FieldsSaved -= HandleEditableFieldsPresenterOnFieldsSaved;
            }
            SetOrderConfiguration(_editableOrderDraft);

            if (_orderConfiguration != null)
            {
                _editableFieldsPresenter = await _orderConfiguration.GetAvailableOrderItemFieldsAsync(this);
                // Saving fields in the presenter raises this item's internal EditableFieldsChanged
                // event.
                _editableFieldsPresenter.FieldsSaved += HandleEditableFieldsPresenterOnFieldsSaved;
                availableData = _editableFieldsPresenter;
            }

            return availableData;
        }
        /// <summary>
        /// Vrací dostupná pole položky objednávky pouze pro čtení.
        /// </summary>
        /// <returns>Pole položky objednávky.</returns>
        public async Task<FieldsPresenter> GetAvailableOrderItemFieldsAsReadOnlyAsync()
        {
            FieldsPresenter availableData = null;
            // Uses the same lazily created configuration as the editable variant, but no handler
            // is attached because the presenter is read-only.
            SetOrderConfiguration(_editableOrderDraft);

            if (_orderConfiguration != null)
            {
                availableData = await _orderConfiguration.GetAvailableOrderItemFieldsAsReadOnlyAsync(this);
            }

            return availableData;
        }

        /// <summary>
        /// Loads the business delivery schedules and wraps each one in a read-only presenter
        /// object.
        /// </summary>
        public async Task<CollectionPresenter<ReadOnlyDeliverySchedule>> GetDeliverySchedulesAsync()
        {
            var readOnlyDeliverySchedules = new List<ReadOnlyDeliverySchedule>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Loading must happen before the foreach, which enumerates the loaded items.
                BlEditableOrderItem.DeliverySchedules.LoadItems();

                foreach (var orderSchedule in BlEditableOrderItem.DeliverySchedules)
                {
                    readOnlyDeliverySchedules.Add(new ReadOnlyDeliverySchedule(orderSchedule));
                }
            });

            return new CollectionPresenter<ReadOnlyDeliverySchedule>(readOnlyDeliverySchedules);
        }

        /// <summary>
        /// Change reasons only exist for drafts created from a final order; other drafts get null
        /// without touching the scheduler.
        /// </summary>
        public async Task<CodelistItem> GetChangeReasonAsync()
        {
            CodelistItem result = null;

            // This flag gates all change reason methods in the same way.
            if (_editableOrderDraft.BlOrderDraft.IsCreatedFromFinal)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var blChangeReason = BlEditableOrderItem.ChangeReason;
                    if (blChangeReason != null)
                    {
                        result = new CodelistItem(blChangeReason);
                    }
                });
            }
            return result;
        }

        /// <summary>
        /// Gives reason choices only for a draft created from a final order, and picks them by the
        /// current quantity change status. NotChange and other statuses get an empty list. The status
        /// is computed fresh here, not read from the cached ChangeStatus.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetChangeReasonPossibleValuesAsync()
        {
            var possibleChangeReasons = new List<CodelistItem>();

            if (_editableOrderDraft.BlOrderDraft.IsCreatedFromFinal)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var rowQtyChangeStatus = BlEditableOrderItem.GetOrderRowQtyChangeStatus();
                    CodelistItemCollection collection = null;
                    // The business status is cast to this layer's enum, so the two enums must keep
                    // matching values. Statuses without a case, such as NotChange, leave the
                    // collection null.
                    switch ((OrderRowQtyChangeStatus)rowQtyChangeStatus)
                    {
                        case OrderRowQtyChangeStatus.Increase:
                            collection = BlEditableOrderItem.IncreaseReasonPossibleValues;
                            break;
                        case OrderRowQtyChangeStatus.Decrease:
                            collection = BlEditableOrderItem.DecreaseReasonPossibleValues;
                            break;
                        case OrderRowQtyChangeStatus.Rejected:
                            collection = BlEditableOrderItem.RejectedReasonPossibleValues;
                            break;
                    }

                    // Only a chosen collection is loaded and converted into presenter items.
                    if (collection != null)
                    {
                        collection.LoadItems();

                        foreach (var blCodelistItem in collection)
                        {
                            possibleChangeReasons.Add(new CodelistItem(blCodelistItem));
                        }
                    }
                });
            }

            return new CollectionPresenter<CodelistItem>(possibleChangeReasons);
        }

        /// <summary>
        /// Accepts a reason only if it fits the cached ChangeStatus, then stores it and refreshes
        /// validation. A null reason clears the value whenever the draft comes from a final order.
        /// </summary>
        public async Task SetChangeReasonAsync(CodelistItem reason)
        {
            var success = false;

            if (_editableOrderDraft.BlOrderDraft.IsCreatedFromFinal)
            {
                // The cached status is used, so the check reflects the last InitChangeStatus or
                // CheckIfChangeStatusChangedAsync result.
                var rowStatus = ChangeStatus;

                // Example: with the cached status Decrease, a reason of type
                // OrderRowDecreaseReason passes, while an OrderRowIncreaseReason fails. With
                // NotChange, every non-null reason fails.
                success = reason == null || (reason.BlCodelistItem.Type == CodelistItemId.OrderRowIncreaseReason &&
                                                rowStatus == OrderRowQtyChangeStatus.Increase)
                          || (reason.BlCodelistItem.Type == CodelistItemId.OrderRowDecreaseReason &&
                              rowStatus == OrderRowQtyChangeStatus.Decrease)
                          || (reason.BlCodelistItem.Type == CodelistItemId.OrderRowRejectionReason &&
                              rowStatus == OrderRowQtyChangeStatus.Rejected);
            }

            // Throws before anything is scheduled, so a rejected reason leaves the business item
            // unchanged. The same happens for any call on a draft not created from a final order.
            if (!success)
            {
                throw new InvalidOperationException();
            }

            // Assignment and validation run in one scheduled block; RefreshAllValidation is marked
            // as requiring the scheduler.
            await CustomTaskScheduler.Schedule(() =>
            {
                BlEditableOrderItem.ChangeReason = reason?.BlCodelistItem;
                RefreshAllValidation();
            });
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Detaches every handler this item attached: the draft's price change event, the fields
        /// presenter and the current manual discount objects.
        /// </summary>
        internal void Dispose()
        {
            _isDispose = true;

            if (_editableOrderItem != null)
            {
                UnhookEvents();
            }

            if (_editableFieldsPresenter != null)
            {
                _editableFieldsPresenter.FieldsSaved -= HandleEditableFieldsPresenterOnFieldsSaved;
            }

            // Only the current discount list is reached here; lists replaced earlier were already
            // detached in GetApplicableManualDiscountsAsync.
            if (_applicableManualDiscounts != null)
            {
                foreach (ApplicableManualDiscount applicableManualDiscount in _applicableManualDiscounts)
                {
                    applicableManualDiscount.ValuesChanged -= HandleOnApplicableManualDiscountOnValuesChanged;
                }
            }
        }

        /// <summary>
        /// Turns the collection's event-driven loading into a task. It subscribes a handler that
        /// completes the task source on a Reset change, loads the items on the scheduler, waits for
        /// the result, then unsubscribes.
        /// </summary>
        internal async Task<CollectionPresenter<ApplicableManualDiscount>> GetApplicableManualDiscountsInternalAsync()
        {
            var tcs = new TaskCompletionSource<CollectionPresenter<ApplicableManualDiscount>>();

            var collection = _editableOrderItem.ApplicableManualDiscounts;

            // A lambda is stored in a variable so the exact same delegate can be removed
            // afterwards.
            EventHandler<BusinessCollectionChangedArgs> handler =
                (sender, arg) => HandleApplicableManualDiscountsOnBusinessCollectionChanged(sender, arg, tcs);

            collection.BusinessCollectionChanged += handler;

            // Loading is what triggers the Reset notification that completes the task source.
            await CustomTaskScheduler.Schedule(collection.LoadItems);

            var getApplicableManualDiscountsTask = tcs.Task;
            // Completes only once a Reset change has been handled; changes with other actions
            // leave the task pending.
            await getApplicableManualDiscountsTask;
            var result = getApplicableManualDiscountsTask.Result;


            // Removed after the result arrives, so later collection changes do not reach this
            // call's task source.
            collection.BusinessCollectionChanged -= handler;

            return result;
        }

        /// <summary>
        /// The label getters below all follow one pattern: read a single business-layer label
        /// string on the scheduler and return it, possibly null.
        /// </summary>
        internal async Task<string> GetCodelist1LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = BlEditableOrderItem.Codelist1Label;
            });

            return result;
        }
        internal async Task<string> GetCodelist2LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = BlEditableOrderItem.Codelist2Label;
            });

            return result;
        }
        internal async Task<string> GetCodelist3LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = BlEditableOrderItem.Codelist3Label;
            });

            return result;
        }
        internal async Task<string> GetCodelist4LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = BlEditableOrderItem.Codelist4Label;
            });

            return result;
        }
        internal async Task<string> GetCodelist5LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = BlEditableOrderItem.Codelist5Label;
            });

            return result;
        }
        internal async Task<string> GetCodelist6LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = BlEditableOrderItem.Codelist6Label;
            });

            return result;
        }

        internal async Task<string> GetTextFieldLabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = BlEditableOrderItem.TextFieldLabel;
            });

            return result;
        }

        internal async Task<string> GetIntegerFieldLabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = BlEditableOrderItem.IntegerFieldLabel;
            });

            return result;
        }

        internal async Task<string> GetDecimalFieldLabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = BlEditableOrderItem.DecimalFieldLabel;
            });

            return result;
        }

        /// <summary>
        /// The possible-values getters below read the business collection on the scheduler, then
        /// convert it through GetCodelistValuesAsync outside the scheduled block.
        /// </summary>
        internal async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editableOrderItem.Codelist1PossibleValues;
            });

            // Called on whatever the scheduled read returned, so the business item must provide
            // the collection.
            return await codelistItemCollection.GetCodelistValuesAsync();
        }
        internal async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editableOrderItem.Codelist2PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }
        internal async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editableOrderItem.Codelist3PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }
        internal async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editableOrderItem.Codelist4PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }
        internal async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editableOrderItem.Codelist5PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }
        internal async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editableOrderItem.Codelist6PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Reports whether the cached result has any failure validated per product; false before
        /// the first validation.
        /// </summary>
        internal bool ContainsPerProductValidation()
        {
            var result = false;
            if (_orderItemValidationResult != null)
            {
                result = _orderItemValidationResult.FailedValidations.Any(x => x.IsValidatedPerProduct);
            }
            return result;
        }

        /// <summary>
        /// Metoda zajistí veškeré aktivity po změně množství.
        /// </summary>
        internal void ExecuteAfterQuantityChanged()
        {
            // Tells the draft to refresh external pricing before the quantity events reach
            // listeners.
            if (_editableOrderDraft != null)
            {
                _editableOrderDraft.RefreshExternalPricingSuccessfullyFinished();
            }

            OnQuantityChanged();
        }
        /// <summary>
        /// Metoda zajistí veškeré aktivity po změně jednotky.
        /// </summary>
        internal void ExecuteAfterUnitChange()
        {
            OnUnitChanged();
        }

        /// <summary>
        /// Aktualizuje změnu množství pouze u konkrétní položky? 
        /// Metoda se používá při postupně úpravě množství pouze u konkrétní položky objednávky.
        /// </summary>
        internal virtual void UpdateQuantity()
        {
            // Posts QuantityUpdated to the UI context instead of raising it inline; subclasses can
            // override this.
            ApplicationSessionContext.Instance.PostInUiContext(OnRaiseQuantityUpdated);
        }

        /// <summary>
        /// Subscribes at the draft level, so swapping the business item does not need a different
        /// event source.
        /// </summary>
        internal void HookEvents()
        {
            _editableOrderDraft.BlOrderDraft.PricesChangedOrderItem += HandleEditableOrderItemPricesChanged;
        }

        internal void UnhookEvents()
        {
            _editableOrderDraft.BlOrderDraft.PricesChangedOrderItem -= HandleEditableOrderItemPricesChanged;
        }

        /// <summary>
        /// Must run inside the scheduler. When automatic validation is off it does nothing, and
        /// validation then happens on demand via RefreshValidationIfNeeded.
        /// </summary>
        [SchedulerInvocationRequired]
        internal void RefreshAllValidation()
        {
            // Validates this item first, then the whole draft.
            if(_editableOrderDraft != null && _editableOrderDraft.AutomaticValidation)
            {
                RefreshValidation();
                _editableOrderDraft.RefreshValidation();
            }
        }


        /// <summary>
        /// Replaces the cached validation result with a fresh one and posts the events the
        /// difference calls for; the cross-item quota refresh can be turned off by the parameter.
        /// </summary>
        internal void RefreshValidation(bool refreshOtherOrderItemsValidationsIfNeed = true)
        {
            // The whole refresh is skipped while pricing runs, leaving the old cached result in
            // place.
            if (_editableOrderDraft != null && _editableOrderDraft.BlOrderDraft.IsPricingRunning == false)
            {
                // The new result is compared against the still-cached old one before that cache is
                // overwritten further down.
                var newOrderItemValidationResult = _editableOrderItem.Validate();

                // pokud předchozí validace nebyla vůbec nastavena, nebo se změnil stav validace, dáme vědět                                   
                if (_orderItemValidationResult == null ||
                    ValidationResultToValidationStatus(_orderItemValidationResult) !=
                    ValidationResultToValidationStatus(newOrderItemValidationResult))
                {
                    // A status change, for example from warnings only to errors, posts both
                    // events.
                    RaiseValidationStatusChangedEvent();
                    RaiseFailedValidationsChangedEvent();
                }
                else
                {
                    // With the same status, the failed list is checked as a set first, then the
                    // next packaging notification is compared by value.
                    if (FailedValidationsResultWasChanged(newOrderItemValidationResult))
                    {
                        RaiseFailedValidationsChangedEvent();
                    }
                    else if (GetOrderItemNextPackagingNotificationPercentageValidationWasChanged(newOrderItemValidationResult))
                    {
                        RaiseFailedValidationsChangedEvent();
                    }
                }

                // ProductQuotaValidation jsou specifické validace, u kterých posuzujeme změnu hodnoty ExceededQty.
                // Pokud se u nejvíce omezující validace hodnota ExceededQty změnila, předáme ji do
                // OrderItemProductQuotaValidationResult a nastavíme flag changeProductQuotaValidationResult.
                bool changeProductQuotaValidationResult = false;
                // Picks the highest ExceededQty quota failure on each side, so only the most
                // restrictive quota is compared.
                var oldProductQuotaValidationResult = _orderItemValidationResult != null ?
                    GetMostRestrictedProductQuotaValidation(_orderItemValidationResult.FailedValidations)
                    : null;
                var newProductQuotaValidationResult = GetMostRestrictedProductQuotaValidation(newOrderItemValidationResult.FailedValidations);

                // Example: old ExceededQty 5 and new 3 count as a change, and 3 is pushed to the
                // presented quota result. Equal values on both sides count as no change.
                if (oldProductQuotaValidationResult != null && newProductQuotaValidationResult != null)
                {
                    if (oldProductQuotaValidationResult.ExceededQty != newProductQuotaValidationResult.ExceededQty)
                    {
                        // Mění se množství ExceededQty, dáme vědět.
                        changeProductQuotaValidationResult = true;
                        // Only possible after GetFailedValidationsAsync has stored a presented
                        // quota result to update.
                        if (_orderItemProductQuotaValidationResult != null)
                        {
                            var tmpOrderItemProductQuotaValidationResult =
                                OrderItemProductQuotaValidationResult.Create(newProductQuotaValidationResult);
                            // The update runs in the UI context because it notifies the presented
                            // object.
                            ApplicationSessionContext.Instance.PostInUiContext(() =>
                            {
                                _orderItemProductQuotaValidationResult.OnExceededQtyChanged(tmpOrderItemProductQuotaValidationResult.ExceededQty);
                            });
                        }
                    }
                }
                else
                {
                    // alespoň jedna z validací je null; změna nastala, pokud nejsou null obě.
                    changeProductQuotaValidationResult = !(oldProductQuotaValidationResult == null && newProductQuotaValidationResult == null);
                }
               
                // Overwritten only after all comparisons, which need the old result.
                _orderItemValidationResult = newOrderItemValidationResult;

                // When the most restrictive quota changed, other items of the same product may
                // need new validation, so the draft is asked to refresh them; callers pass false
                // to skip this cascade.
                if(refreshOtherOrderItemsValidationsIfNeed && changeProductQuotaValidationResult)
                {
                    // Items without a product internal id have no product to share quotas with.
                    if (_editableOrderItem.ProductInternalId != null)
                    {
                        _editableOrderDraft.RefreshOrderItemsValidationsForProduct(this);
                    }
                }
            }
        }

        /// <summary>
        /// Posts ApplicableManualDiscountsChanged to the UI context; nothing in this class calls it
        /// itself.
        /// </summary>
        internal void RaiseApplicableManualDiscountsChangedEvent()
        {
            ApplicationSessionContext.Instance.PostInUiContext(OnApplicableManualDiscountsChanged);
        }

        /// <summary>
        /// Raised synchronously to internal listeners.
        /// </summary>
        internal void OnReservedDecimalChanged()
        {
            ReservedDecimalChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnReservedIntegerChanged()
        {
            ReservedIntegerChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Raises UnitChanged, then lets the cached product react; before GetProductAsync has run
        /// there is no product to notify.
        /// </summary>
        protected virtual void OnUnitChanged()
        {
            UnitChanged?.Invoke(this, EventArgs.Empty);
            _orderProduct?.OnQuantityOrUnitWasChanged();
        }

        /// <summary>
        /// Called by ExecuteAfterQuantityChanged and by the BlEditableOrderItem setter when the
        /// quantity differs.
        /// </summary>
        protected virtual void OnQuantityChanged()
        {
            QuantityChanged?.Invoke(this, EventArgs.Empty);
            _orderProduct?.OnQuantityOrUnitWasChanged();
        }

        protected virtual void OnOrderTrendChanged()
        {
            OrderTrendChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnValuesChanged()
        {
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPercentageAndAppliedDiscountsChanged()
        {
            PercentageAndAppliedDiscountsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnApplicableManualDiscountsChanged()
        {
            ApplicableManualDiscountsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs in the UI context via UpdateQuantity.
        /// </summary>
        private void OnRaiseQuantityUpdated()
        {
            QuantityUpdated?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Customer product id depends on the draft's customer and sales team; the draft must be
        /// present here.
        /// </summary>
        private string GetCustomerOrderProductId()
        {
            return _editableOrderItem.Product.GetCustomerProductId(_editableOrderDraft.BlOrderDraft.Customer, 
                _editableOrderDraft.BlOrderDraft.SalesTeam);
        }

        /// <summary>
        /// Returns null without a draft or without a wholesaler on it.
        /// </summary>
        private string GetWholesalerOrderProductId()
        {
            string wholesalerOrderProductId = null;

            if (_editableOrderDraft != null)
            {
                var wholesaler = _editableOrderDraft.BlOrderDraft.Wholesaler;

                if (wholesaler != null)
                {
                    wholesalerOrderProductId = _editableOrderItem.Product.GetWholesalerProductId(wholesaler);
                }
            }

            return wholesalerOrderProductId;
        }

        /// <summary>
        /// Refreshes when nothing is cached yet, or when automatic validation is off and the cache
        /// is not kept current by RefreshAllValidation and the price change handler.
        /// </summary>
        private void RefreshValidationIfNeeded()
        {
            if (_orderItemValidationResult == null ||
                _editableOrderDraft != null && _editableOrderDraft.AutomaticValidation == false)
            {
                RefreshValidation();
            }            
        }

        /// <summary>
        /// Reports whether the set of failed validations differs between the cached result and the
        /// given one. Counts are compared first, and only equal non-zero counts go on to an element
        /// comparison.
        /// </summary>
        private bool FailedValidationsResultWasChanged(OrderItemValidation orderItemValidationResult)
        {
            bool failedValidationsResultWasChanged = false;

            var countOfOldValidations = 0;
            var countOfNewValidations = 0;

            if (_orderItemValidationResult != null)
            {
                countOfOldValidations = _orderItemValidationResult.FailedValidations.Count();
            }

            if (orderItemValidationResult != null)
            {
                countOfNewValidations = orderItemValidationResult.FailedValidations.Count();
            }

            // Two empty lists count as unchanged, and any count difference counts as changed right
            // away.
            if (countOfOldValidations == countOfNewValidations && countOfOldValidations > 0)
            {
                if (_orderItemValidationResult != null && orderItemValidationResult != null)
                {
                    // HashSets rely on the presenter result's equality, so equal failures created
                    // separately must compare equal. Duplicates collapse within a set.
                    var oldValidationResults = new HashSet<OrderItemValidationResult>();
                    var validationResult = new HashSet<OrderItemValidationResult>();
                   
                    //Převedeme všechny FailedValidations na ApplicationLayer stranu
                    foreach (var validation in _orderItemValidationResult.FailedValidations)
                    {
                        oldValidationResults.Add(OrderItemValidationResult.Create(validation));
                    }

                    //Převedeme všechny FailedValidations na ApplicationLayer stranu
                    foreach (var validation in orderItemValidationResult.FailedValidations)
                    {
                        validationResult.Add(OrderItemValidationResult.Create(validation));
                    }

                    //Následné porovnání proběhne až na ApplicationLayer straně.
                    //ExceptWith - metoda odstraní ze staré kolekce (oldValidationResults) všechny prvky, které se nacházejí v nové kolekci (validationResult)
                    //ExceptWith - Příklad:
                    //starý totalValidationResult: CorrectValueOrMinQtyOrAmountValidationFailure>OrderItemProductQuotaValidationFailure>OrderItemAmountToBeInvoicedFailedValidation
                    //nový totalValidationResult: CorrectValueOrMinQtyOrAmountValidationFailure>OrderItemAmountToBeInvoicedFailedValidation
                    //Po aplikování metody ExceptWith oldValidationResult = {OrderItemProductQuotaValidationFailure} a validationResult = { CorrectValueOrMinQtyOrAmountValidationFailure, OrderItemAmountToBeInvoicedFailedValidation}
                    oldValidationResults.ExceptWith(validationResult);
                    if (oldValidationResults.Count > 0)
                    {
                        failedValidationsResultWasChanged = true;
                    }
                }
            }
            else if (countOfOldValidations != countOfNewValidations)
            {
                // Example: 2 old failures and 3 new ones are changed without any comparison of
                // elements.
                failedValidationsResultWasChanged = true;
            }

            return failedValidationsResultWasChanged;
        }

        /// <summary>
        /// Completes the task source from GetApplicableManualDiscountsInternalAsync once the
        /// collection reports a Reset, converting each business discount into a presenter object on
        /// the scheduler.
        /// </summary>
        private async void HandleApplicableManualDiscountsOnBusinessCollectionChanged(object sender, BusinessCollectionChangedArgs businessCollectionChangedArgs, TaskCompletionSource<CollectionPresenter<ApplicableManualDiscount>> getApplicableManualDiscountsTask)
        {
            // Only Reset completes the result; add, remove and other actions are ignored here.
            if (businessCollectionChangedArgs.CollectionChangedEventArgs.Action == 
                System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                if (getApplicableManualDiscountsTask != null)
                {
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        var discounts = new List<ApplicableManualDiscount>();

                        // The sender is expected to be the manual discount collection the handler
                        // was attached to.
                        foreach (var applicableManualDiscount in sender as ApplicableManualDiscountCollection)
                        {
                            discounts.Add(_applicableManualDiscountFactory.Create(applicableManualDiscount));
                        }

                        // TrySetResult leaves the first result in place and does not throw if a
                        // second Reset arrives before the handler is removed.
                        getApplicableManualDiscountsTask?.TrySetResult(new CollectionPresenter<ApplicableManualDiscount>(discounts));
                    });
                }
            }
        }

        /// <summary>
        /// Handles PricesChangedOrderItem event of BlEditableOrderItem.
        /// Refresh validation again and executes events OrderTrendChanged, PercentageAndAppliedDiscountsChanged
        /// and ValuesChanged which inform UI that they should recalculate its values and show corresponding
        /// messages. 
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="i">OrderItemInternalId.</param>
        private async void HandleEditableOrderItemPricesChanged(object sender, int i)
        {
            // The draft raises this for every item, so only the matching internal id is handled.
            if (i == OrderItemInternalId)
            {
                if (_editableOrderDraft != null && _editableOrderDraft.AutomaticValidation)
                {
                    // RefreshValidation does nothing while pricing runs, so it waits for internal
                    // pricing before refreshing.
                    await _editableOrderDraft.WaitForInternalPricingFinishedAsync();
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        RefreshValidation();
                    });
                }
                // The UI value, discount and trend events are posted even when automatic
                // validation is off.
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    OnValuesChanged();
                    OnPercentageAndAppliedDiscountsChanged();
                    OnOrderTrendChanged();
                });
            }
        }

        /// <summary>
        /// Errors outrank warnings: any Error gives OneOrMoreErrorValidationsFailed, other failures
        /// give FailedOnlyWarningValidations, and a null or empty result gives IsValid.
        /// </summary>
        private ValidationStatus ValidationResultToValidationStatus(OrderItemValidation orderItemValidationResult)
        {
            var validationStatus = ValidationStatus.IsValid;

            if (orderItemValidationResult != null)
            {
                if (orderItemValidationResult.FailedValidations.Any(x => x.Type == ValidationResultType.Error))
                {
                    validationStatus = ValidationStatus.OneOrMoreErrorValidationsFailed;
                }
                else if (orderItemValidationResult.FailedValidations.Any())
                {
                    validationStatus = ValidationStatus.FailedOnlyWarningValidations;
                }
            }
            return validationStatus;
        }

        private void RaiseValidationStatusChangedEvent()
        {
            // The handler is captured at raise time; if there are no subscribers then, nothing is
            // posted.
            var handler = ValidationStatusChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        private void RaiseFailedValidationsChangedEvent()
        {
            var handler = FailedValidationsChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Creates the configuration once; later calls keep the existing one even when passed
        /// another order.
        /// </summary>
        private void SetOrderConfiguration(Order order)
        {
            if (_orderConfiguration == null && order != null)
            {
                _orderConfiguration = new OrderConfiguration(order);
            }
        }

        /// <summary>
        /// Returns the quota failure with the highest ExceededQty, or null when there is none.
        /// </summary>
        private BlOrderItemProductQuotaValidationResult GetMostRestrictedProductQuotaValidation(
            IEnumerable<BlOrderItemValidationResult> allValidations)
        {
            // Entries with the quota identification are cast with as, so they are expected to be
            // quota results.
            var productQuotaValidations =
                allValidations.Where(v => v.Identification == BusinessLayer.Documents.Orders.OrderItemValidationFailure.ProductQuotaWasExceeded)
                    .Select(v => v as BlOrderItemProductQuotaValidationResult).ToList();

            // Sorts in descending order. Example: ExceededQty values 5, 12 and 3 give 12 first, so
            // the 12 entry is returned.
            productQuotaValidations.Sort(
                (v1, v2) => v2.ExceededQty.CompareTo(v1.ExceededQty));

            return productQuotaValidations.FirstOrDefault();
        }

        /// <summary>
        /// Forwards saves from the current fields presenter as this item's EditableFieldsChanged.
        /// </summary>
        private void HandleEditableFieldsPresenterOnFieldsSaved(object sender, EventArgs eventArgs)
        {
            EditableFieldsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// On applicable manual discounts value changed. To pass information to the next level, re-type sender object.
        /// </summary>
        /// <param name="applicableManualDiscount">The changed applicable manual discount.</param>
        private void OnApplicableManualDiscountsValueChanged(ApplicableManualDiscount applicableManualDiscount)
        {
            ApplicableManualDiscountValueChanged?.Invoke(this, applicableManualDiscount);
        }

        /// <summary>
        /// The sender is cast directly, so only ApplicableManualDiscount instances may raise this
        /// handler.
        /// </summary>
        private void HandleOnApplicableManualDiscountOnValuesChanged(object sender, EventArgs e)
        {
            OnApplicableManualDiscountsValueChanged((ApplicableManualDiscount)sender);
        }

        protected virtual void OnChangeStatusChanged()
        {
            ChangeStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Refreshes the cached status from the business layer's own computation and raises
        /// ChangeStatusChanged only when the value really differs. Drafts not created from a final
        /// order keep the NotChange status.
        /// </summary>
        internal async Task CheckIfChangeStatusChangedAsync()
        {
            if (_editableOrderDraft.BlOrderDraft.IsCreatedFromFinal)
            {
                OrderRowQtyChangeStatus actualStatus = OrderRowQtyChangeStatus.NotChange;
                // The business-layer status is cast to this layer's enum, and the cache is updated
                // only when the value differs.
                await CustomTaskScheduler.Schedule(() => { actualStatus = (OrderRowQtyChangeStatus)BlEditableOrderItem.GetOrderRowQtyChangeStatus(); });
                if (_changeStatus != actualStatus)
                {
                    _changeStatus = actualStatus;
                    OnChangeStatusChanged();
                }
            }
        }

        /// <summary>
        /// Sets the starting change status against the confirmed quantity. Outside a draft created
        /// from a final order it is always NotChange. Without OrderedQuantity, any positive quantity
        /// counts as Increase. Examples: ordered 10 and current 0 gives Rejected, ordered 10 and
        /// current 4 gives Decrease, ordered 10 and current 12 gives Increase, ordered 10 and
        /// current 10 gives NotChange.
        /// </summary>
        protected void InitChangeStatus(BlEditableOrderItem editableOrderItem)
        {
            // Starts from NotChange so non-final drafts keep it.
            _changeStatus = OrderRowQtyChangeStatus.NotChange;

            if (_editableOrderDraft.BlOrderDraft.IsCreatedFromFinal)
            {
                // Without an ordered quantity this is the final answer. Example: quantity 3 gives
                // Increase and quantity 0 gives NotChange.
                _changeStatus = editableOrderItem.Quantity > 0 ? OrderRowQtyChangeStatus.Increase : OrderRowQtyChangeStatus.NotChange;

                if (editableOrderItem.OrderedQuantity != null)
                {
                    // Zero against a positive order is Rejected; ordered 0 with current 0 skips
                    // this and ends in the equality branch as NotChange.
                    if (editableOrderItem.Quantity == 0 && editableOrderItem.OrderedQuantity > 0)
                    {
                        _changeStatus = OrderRowQtyChangeStatus.Rejected;
                    }
                    else if (editableOrderItem.OrderedQuantity > editableOrderItem.Quantity)
                    {
                        _changeStatus = OrderRowQtyChangeStatus.Decrease;
                    }
                    else if (editableOrderItem.OrderedQuantity < editableOrderItem.Quantity)
                    {
                        _changeStatus = OrderRowQtyChangeStatus.Increase;
                    }
                    else if (editableOrderItem.OrderedQuantity == editableOrderItem.Quantity)
                    {
                        _changeStatus = OrderRowQtyChangeStatus.NotChange;
                    }
                }
            }
        }

        /// <summary>
        /// True only when both the old and new next packaging notifications exist and differ by
        /// Equals. An entry that appears or disappears returns false here, and the set comparison
        /// that runs before it in RefreshValidation catches that case.
        /// </summary>
        private bool GetOrderItemNextPackagingNotificationPercentageValidationWasChanged(OrderItemValidation orderItemValidationResult)
        {
            bool wasChanged = false;
            // The entry with this identification is cast directly, so it must be a next packaging
            // result; a missing cached result gives null.
            var oldOrderItemNextPackagingNotificationPercentageValidationResult =
                (BusinessLayer.Documents.Orders.OrderItemNextPackagingNotificationPercentageValidationResult)_orderItemValidationResult?.FailedValidations?.FirstOrDefault(
                    x => x.Identification == BusinessLayer.Documents.Orders.OrderItemValidationFailure.OrderMoreToNextPackaging);
            var newOrderItemNextPackagingNotificationPercentageValidationResult =
                (BusinessLayer.Documents.Orders.OrderItemNextPackagingNotificationPercentageValidationResult)orderItemValidationResult.FailedValidations.FirstOrDefault(
                    x => x.Identification == BusinessLayer.Documents.Orders.OrderItemValidationFailure.OrderMoreToNextPackaging);
            // Comparison uses the business result's Equals, so a change in any value it compares
            // is reported.
            if (oldOrderItemNextPackagingNotificationPercentageValidationResult != null &&
                newOrderItemNextPackagingNotificationPercentageValidationResult != null)
            {
                wasChanged = !oldOrderItemNextPackagingNotificationPercentageValidationResult.Equals(
                    newOrderItemNextPackagingNotificationPercentageValidationResult);
            }

            return wasChanged;
        }

        #endregion

        #region IProductInformationData

        /// <summary>
        /// Explicit interface members give product information consumers the business product and
        /// the ids for this item.
        /// </summary>
        Ixritec.BusinessLayer.Products.Product IProductInformationData.BlProduct => _editableOrderItem.Product;

        /// <summary>
        /// Computed on every access.
        /// </summary>
        string IProductInformationData.CustomerOrderProductId => GetCustomerOrderProductId();

        string IProductInformationData.WholesalerOrderProductId => GetWholesalerOrderProductId();

        #endregion

        #region Overrides

        /// <summary>
        /// Decides, among other things, whether manual discounts load; Rejected items get none.
        /// </summary>
        public abstract OrderItemTypeValue ItemType { get; }

        public abstract Task<CollectionPresenter<HistoricalProductOrderData>> GetHistoricalOrderDataAsync();

        /// <summary>
        /// Quantity in base units for the trend, or null when there is no history.
        /// </summary>
        internal abstract Task<decimal?> GetHistoricalQuantityAsync();

        #endregion

        #region Properties

        /// <summary>
        /// The setter replaces the business item while keeping this wrapper and its cached
        /// validation, product and presenters.
        /// </summary>
        internal BlEditableOrderItem BlEditableOrderItem
        {
            get { return _editableOrderItem; }

            set
            {
                // Both calls target the draft's event, so the subscription is removed and added
                // again unchanged.
                UnhookEvents();
                decimal oldQuantity = _editableOrderItem.Quantity;
                _editableOrderItem = value;
                HookEvents();

                // Decimal Equals compares values, so 5.0 and 5.00 count as equal. A change from 5
                // to 7 raises QuantityChanged, but unlike ExecuteAfterQuantityChanged it does not
                // trigger the draft's pricing refresh.
                if (oldQuantity.Equals(_editableOrderItem.Quantity) == false)
                {
                    OnQuantityChanged();
                }
            }
        }

        /// <summary>
        /// Passes through the business item's general info collection.
        /// </summary>
        internal GenInfoCollection GenInfoCollection => _editableOrderItem.GenInfoCollection;

        /// <summary>
        /// Read live from the draft on each access, unlike the product type chosen once in
        /// GetProductAsync.
        /// </summary>
        internal bool IsQuickOrderModeEnabled => _editableOrderDraft.OrderMode.IsQuickOrderModeEnabled;
        /// <summary>
        /// Presented quota result stored by GetFailedValidationsAsync and updated by
        /// RefreshValidation when ExceededQty changes.
        /// </summary>
        private OrderItemProductQuotaValidationResult _orderItemProductQuotaValidationResult;

        #endregion
        /// <summary>
        /// Cached product wrapper created by GetProductAsync and notified on quantity or unit
        /// changes.
        /// </summary>
        private OrderProduct _orderProduct;
    }
}
