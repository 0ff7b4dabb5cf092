/*
 * Wraps one business-layer order product and an optional editable order item so that a quick-order
 * row can show and edit its quantity, inventory, reserved fields, delivery date and manual
 * discounts. Business-layer reads and writes run inside CustomTaskScheduler.Schedule lambdas, and
 * every outward event is posted to the UI context through ApplicationSessionContext. Events from
 * the editable item are hooked in the constructor, after a refresh or after a bulk insert, turned
 * by the handlers into this row's own events, and unhooked before the item is replaced, removed or
 * disposed. Three tuple caches hold the delivery schedule and the two kinds of manual discount,
 * and RemoveOrderItemAsync resets all of them. The unique identifier joins the product id and the
 * order-item id, and it is recomputed through a caller-supplied callback whenever the item
 * changes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Warehouses;

using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Warehouses;

using ProductAvailability = Ixritec.ApplicationLayer.Warehouses.ProductAvailability;
using WarehouseType = Ixritec.BusinessLayer.Warehouses.WarehouseType;

#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Abstract base for a product row of an order. Subclasses supply ItemType and can override the
    /// protected virtual getters to fetch the order item, its history and its discounts in their
    /// own way.
    /// </summary>
    public abstract class OrderProductItemBase : OrderProduct
    {

        #region Private Fields

        /// <summary>
        /// Business-layer product row. It supplies the product id for the identifier and the
        /// inventory record that SetInventoryAsync, GetInventoryAsync and RemoveInventoryAsync work
        /// on.
        /// </summary>
        private readonly BusinessLayer.Documents.Orders.OrderProduct _orderProduct;
        /// <summary>
        /// Receives UpdateItemIdentifier and returns a Task, so the owner decides when the
        /// identifier is recomputed. It comes from the constructor and is replaced in RefreshAsync
        /// by the list presenter's UpdateProductIdentifierAsync.
        /// </summary>
        protected Func<Func<(string OldValue, string NewValue)>, Task> UpdateIdentifierAction;
        /// <summary>
        /// Null while the product has no order item. Most getters then fall back to an empty
        /// collection, IsValid or null. RefreshAsync and ReinitAfterBulkInsertNewOrderItemAsync
        /// replace it, and RemoveOrderItemAsync clears it.
        /// </summary>
        protected EditableOrderItem EditableOrderItem;

        /// <summary>
        /// Either the product id alone or productId_orderItemId. For example, product 42 with order
        /// item 7 gives "42_7". Only SetIdentifier writes it.
        /// </summary>
        private string _uniqueIdentifier;

        // cached results, so that we don't have to read them out unnecessarily multiple times
        protected (bool IsInitialized, BusinessLayer.Documents.Orders.EditableDeliverySchedule Result) EditableDeliverySchedule;
        /// <summary>
        /// IsInitialized tells "not looked up yet" apart from a lookup that found nothing. A
        /// product with no applicable discount therefore caches null and is not searched again.
        /// </summary>
        protected (bool IsInitialized, ApplicableManualDiscount Result) ApplicablePercentageManualDiscount;
        protected (bool IsInitialized, ApplicableManualDiscount Result) ApplicableSpecialPriceManualDiscount;

        /// <summary>
        /// Unit of the row. GetProductPackageAsync fills it on first use, and the item's
        /// UnitChanged handler clears it.
        /// </summary>
        private ProductPackage _productPackage;
        /// <summary>
        /// Decides for each row whether inventory may be edited. The constructor runs it, and
        /// RefreshAsync runs it again after swapping in the list presenter's
        /// CheckIsOrderProductItemFirst.
        /// </summary>
        protected Func<OrderProductItemBase, Boolean> CheckIsInventoryEditingEnabledAction;
        /// <summary>
        /// Source of the current quantity. None hides Quantity, Manually marks user input, and
        /// Inventory marks a value derived from inventory. Write it through the property so that
        /// IsAutomaticallyEnteredChanged is raised.
        /// </summary>
        private QuantityFilledVia _quantityFilledVia;
        /// <summary>
        /// Per-row flag only. GetIsInventoryEditingEnabledAsync also requires the user's
        /// quick-order inventory field option.
        /// </summary>
        private Boolean _isInventoryEditingEnabled;

        // Quick order functionality
        protected EditableOrderItemQuickEntryFieldsPresenter FieldsPresenter;

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters here. The identifier must exist before the zero-quantity cache is searched
        /// by it, and events are hooked before _isOrdered and the inventory check are evaluated.
        /// The zero-quantity flag lets a row the user filled with 0 before its item existed keep
        /// the Manually state.
        /// </summary>
        protected OrderProductItemBase(BusinessLayer.Documents.Orders.OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, EditableOrderItem editableOrderItem,
            Func<Func<(string OldValue, string NewValue)>, Task> updateIdentifier, Func<OrderProductItemBase, Boolean> checkIsInventoryEditingEnabledAction, Boolean checkWhetherWasAlreadyCreatedWithZeroQuantity, Boolean hookOrderItemEvents) : base(orderProduct, editableOrderDraft)
        {
            _orderProduct = orderProduct;
            EditableOrderItem = editableOrderItem;
            UpdateIdentifierAction = updateIdentifier;
            // Runs before the cache lookup below, which uses _uniqueIdentifier as its key.
            SetIdentifier();

            ApplicablePercentageManualDiscount = (IsInitialized: false, Result: null);
            ApplicableSpecialPriceManualDiscount = (IsInitialized: false, Result: null);
            EditableDeliverySchedule = (IsInitialized: false, Result: null);

            // an item manually entered with quantity 0 before it was created keeps the manually filled state
            var wasManuallyEnteredWithZeroQty = checkWhetherWasAlreadyCreatedWithZeroQuantity && _editableOrderDraft.ManuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache.Contains(_uniqueIdentifier);
            if (wasManuallyEnteredWithZeroQty)
            {
                // The key is consumed, so the manual state carries over only once. A later row
                // with the same identifier starts from None unless its quantity is positive.
                _editableOrderDraft.ManuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache.Remove(_uniqueIdentifier);
            }
            // && binds tighter than ||, so this reads as (item exists and quantity > 0) or
            // wasManuallyEnteredWithZeroQty. For example, an existing item with quantity 0 and no
            // cache entry gets None, so Quantity reads null.
            _quantityFilledVia = EditableOrderItem != null && EditableOrderItem.Quantity > 0M || wasManuallyEnteredWithZeroQty ? QuantityFilledVia.Manually : QuantityFilledVia.None;

            if (hookOrderItemEvents)
            {
                // Unhooking first keeps handlers from being attached twice. Removing a handler
                // that is not attached does nothing.
                UnHookEditableOrderItemEvents();
                HookEditableOrderItemEvents();
            }

            // Starting ordered state: true only for an existing item with a positive quantity.
            _isOrdered = GetIsOrderProductItemOrdered();

            CheckIsInventoryEditingEnabledAction = checkIsInventoryEditingEnabledAction;
            // Evaluated after every other field of this class is set, because the callback
            // receives this row. Without a callback, inventory editing stays disabled.
            _isInventoryEditingEnabled = CheckIsInventoryEditingEnabledAction?.Invoke(this) ?? false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Concrete kind of row, supplied by each subclass.
        /// </summary>
        public abstract OrderProductItemType ItemType { get; }

        /// <summary>
        /// Returns the cached string, which changes only through SetIdentifier.
        /// </summary>
        public override string UniqueIdentifier => _uniqueIdentifier;

        /// <summary>
        /// Null unless Quantity is positive. Because Quantity is null while QuantityFilledVia is
        /// None, the value is also hidden in that state.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? ValueWithoutVAT => Quantity > 0M ? EditableOrderItem?.ValueWithoutVAT : null;

        public override OrderProductType Type => OrderProductType.ProductItem;
        

        #endregion

        #region Factory Methods


        /// <summary>
        /// Builds a row with no identifier callback and no inventory check, so inventory editing
        /// starts disabled.
        /// </summary>
        internal static OrderProductItemBase Create(BusinessLayer.Documents.Orders.OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, EditableOrderItem editableOrderItem)
        {
            return CreateOrderProductItem(orderProduct, editableOrderDraft, editableOrderItem, null, null);
        }

        /// <summary>
        /// Same as above but passes the callbacks through. DuplicateOrderItemAsync uses this
        /// overload to give the copy the current callbacks.
        /// </summary>
        internal static OrderProductItemBase Create(BusinessLayer.Documents.Orders.OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, EditableOrderItem editableOrderItem,
            Func<Func<(string OldValue, string NewValue)>, Task> updateIdentifier, Func<OrderProductItemBase, bool> checkIsInventoryEditingEnabledAction)
        {
            return CreateOrderProductItem(orderProduct, editableOrderDraft, editableOrderItem, updateIdentifier, checkIsInventoryEditingEnabledAction);
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Public events are never invoked directly. Each one is posted to the UI context through
        /// PostInUiContext, with this row as sender.
        /// </summary>
        public event EventHandler ValuesChanged;
        public event EventHandler PackageChanged;
        public event EventHandler HistoricalDataChanged;
        public event EventHandler ValidationStatusChanged;
        public event EventHandler FailedValidationsChanged;
        public event EventHandler TrendChanged;
        public event EventHandler<(string OldValue, string NewValue)> UniqueIdentifierChanged;
        public event EventHandler AppliedDiscountChanged;

        #endregion

        #region Internal Events

        /// <summary>
        /// Internal events for the owning list and its presenters. They are also posted to the UI
        /// context.
        /// </summary>
        internal event EventHandler QuantityUpdated;
        internal event EventHandler ReservedDecimalUpdated;
        internal event EventHandler ReservedIntegerUpdated;
        internal event EventHandler PercentageDiscountChanged;
        internal event EventHandler SpecialPriceDiscountChanged;
        internal event EventHandler InventoryEditingEnabled;
        internal event EventHandler IsAutomaticallyEnteredChanged;

        /// <summary>
        /// Carries the newly created duplicate row.
        /// </summary>
        internal event EventHandler<OrderProductItem> Duplicated;
        internal event EventHandler Removed;

        #endregion

        #region New Protected/Internal Properties

        /// <summary>
        /// The setter compares IsAutomaticallyEntered before and after the write, so the change
        /// event fires only when moving into or out of Inventory. For example, None to Manually
        /// raises nothing, and Inventory to Manually raises it once.
        /// </summary>
        internal QuantityFilledVia QuantityFilledVia 
        {
            get => _quantityFilledVia;
            set
            {
                var wasAutomaticallySet = IsAutomaticallyEntered;
                _quantityFilledVia = value;
                if (wasAutomaticallySet != IsAutomaticallyEntered)
                {
                    OnQuantityIsAutomaticallyEnteredChanged();
                }
            }
        }
        /// <summary>
        /// Business-layer product row this presenter was built from.
        /// </summary>
        internal BusinessLayer.Documents.Orders.OrderProduct OrderProductBl => _orderProduct;

        /// <summary>
        /// Null while QuantityFilledVia is None, even if the item holds a value. An example is an
        /// existing item with quantity 0 that was never entered by hand.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        internal decimal? Quantity => QuantityFilledVia.Equals(QuantityFilledVia.None) == false ? EditableOrderItem?.Quantity : (decimal?)null;
        /// <summary>
        /// True only for a quantity derived from inventory in SetInventoryAsync.
        /// </summary>
        internal bool IsAutomaticallyEntered => QuantityFilledVia.Equals(QuantityFilledVia.Inventory);

        #endregion

        #region General Protected Methods


        /// <summary>
        /// The default returns the held item without awaiting anything. DuplicateOrderItemAsync and
        /// the reserved-field setters call it before reading EditableOrderItem, so an override can
        /// supply the item first.
        /// </summary>
        protected virtual async Task<EditableOrderItem> GetOrderItemAsync()
        {
            return EditableOrderItem;
        }

        /// <summary>
        /// Without an item it returns an empty collection instead of null, so
        /// GetHistoricalOrderDataAsync always has something to index.
        /// </summary>
        protected virtual async Task<CollectionPresenter<HistoricalProductOrderData>> GetHistoricalOrderProductDataAsync()
        {
            return !(EditableOrderItem is null) ? await EditableOrderItem.GetHistoricalOrderDataAsync() : new CollectionPresenter<HistoricalProductOrderData>(new List<HistoricalProductOrderData>());
        }

        /// <summary>
        /// Defaults to the special-price filter below. Overriding changes which discount the cache
        /// picks up.
        /// </summary>
        protected virtual async Task<ApplicableManualDiscount> GetApplicableSpecialPriceManualDiscountAsync()
        {
            return await GetSpecialPriceApplicableManualDiscountAsync();
        }

        /// <summary>
        /// Defaults to the percentage filter below. Overriding changes which discount the cache
        /// picks up.
        /// </summary>
        protected virtual async Task<ApplicableManualDiscount> GetApplicablePercentageManualDiscountAsync()
        {
            return await GetPercentageApplicableManualDiscountAsync();
        }

        /// <summary>
        /// Deletes the product's inventory record on the scheduler. RemoveOrderItemAsync calls it
        /// after removing the item from the draft.
        /// </summary>
        protected async Task RemoveInventoryAsync()
        {
            await CustomTaskScheduler.Schedule(() => _orderProduct.Inventory.Remove());
        }

        /// <summary>
        /// Does nothing without an item. Otherwise it re-runs every validation of the business item
        /// on the scheduler.
        /// </summary>
        protected async Task RefreshItemValidationAsync()
        {
            if (EditableOrderItem != null)
            {
                await CustomTaskScheduler.Schedule(() => EditableOrderItem.RefreshAllValidation());
            }
        }

        #endregion

        #region Sales Orders Specific Methods

        /// <summary>
        /// Empty override, so this row adds no returnable item.
        /// </summary>
        protected override void AddReturnableOrderItem(EditableOrderItem editableOrderItem) { }

        /// <summary>
        /// Answers from the live item quantity, not from the stored _isOrdered.
        /// </summary>
        protected override async Task<bool> IsOrderedAsync()
        {
            return GetIsOrderProductItemOrdered();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each On* method copies the delegate into a local before the null check. The posted
        /// lambda then calls the subscriber list as it stood at that moment, even if it changes
        /// before the post runs.
        /// </summary>
        protected virtual void OnDuplicated(OrderProductItem e)
        {
            var handler = Duplicated;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, e));
            }
        }

        /// <summary>
        /// The argument is not forwarded. Subscribers get EventArgs.Empty and this row as sender.
        /// </summary>
        protected virtual void OnRemoved(OrderProductItemBase e)
        {
            var handler = Removed;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnTrendChanged()
        {
            var handler = TrendChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnPercentageAndAppliedDiscountsChanged()
        {
            var handler = AppliedDiscountChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Delivers both the old and the new identifier to subscribers.
        /// </summary>
        protected virtual void OnUniqueIdentifierChanged((string OldValue, string NewValue) identifiers)
        {
            var handler = UniqueIdentifierChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, identifiers));
            }
        }

        /// <summary>
        /// Subscribes eleven handlers and must stay symmetric with UnHookEditableOrderItemEvents.
        /// Every caller in this class runs the unhook first.
        /// </summary>
        protected void HookEditableOrderItemEvents()
        {
            if (EditableOrderItem != null)
            {
                EditableOrderItem.ValuesChanged += HandleOnEditableOrderItemValuesChanged;
                EditableOrderItem.ReservedDecimalChanged += HandleOnReservedDecimalValueChanged;
                EditableOrderItem.ReservedIntegerChanged += HandleOnReservedIntegerValueChanged;
                EditableOrderItem.ValidationStatusChanged += HandleOnValidationStatusChanged;
                EditableOrderItem.FailedValidationsChanged += HandleOnFailedValidationsChanged;
                EditableOrderItem.QuantityChanged += HandleOnQuantityUpdated;
                EditableOrderItem.UnitChanged += HandleOnEditableOrderItemOnUnitChanged;
                EditableOrderItem.ApplicableManualDiscountsChanged += HandleOnEditableOrderItemOnApplicableManualDiscountsChanged;
                EditableOrderItem.ApplicableManualDiscountValueChanged += HandleOnEditableOrderItemOnApplicableManualDiscountValueChanged;
                EditableOrderItem.OrderTrendChanged += HandleOnEditableOrderItemTrendChanged;
                EditableOrderItem.PercentageAndAppliedDiscountsChanged += HandleOnEditableOrderItemPercentageAndAppliedDiscounts;
            }
        }

        /// <summary>
        /// Must run on the old item before EditableOrderItem is replaced or disposed. Otherwise the
        /// old item keeps raising events into this row.
        /// </summary>
        protected void UnHookEditableOrderItemEvents()
        {
            if (EditableOrderItem != null)
            {
                EditableOrderItem.ValuesChanged -= HandleOnEditableOrderItemValuesChanged;
                EditableOrderItem.ReservedDecimalChanged -= HandleOnReservedDecimalValueChanged;
                EditableOrderItem.ReservedIntegerChanged -= HandleOnReservedIntegerValueChanged;
                EditableOrderItem.ValidationStatusChanged -= HandleOnValidationStatusChanged;
                EditableOrderItem.FailedValidationsChanged -= HandleOnFailedValidationsChanged;
                EditableOrderItem.QuantityChanged -= HandleOnQuantityUpdated;
                EditableOrderItem.UnitChanged -= HandleOnEditableOrderItemOnUnitChanged;
                EditableOrderItem.ApplicableManualDiscountsChanged -= HandleOnEditableOrderItemOnApplicableManualDiscountsChanged;
                EditableOrderItem.ApplicableManualDiscountValueChanged -= HandleOnEditableOrderItemOnApplicableManualDiscountValueChanged;
                EditableOrderItem.OrderTrendChanged -= HandleOnEditableOrderItemTrendChanged;
                EditableOrderItem.PercentageAndAppliedDiscountsChanged -= HandleOnEditableOrderItemPercentageAndAppliedDiscounts;
            }
        }

        /// <summary>
        /// Creates a second order item for the same product, item type and unit with quantity 0. It
        /// wraps that item through Create with the same callbacks and announces it through
        /// Duplicated. The cast requires the current item to be an EditableStandardOrderItem.
        /// </summary>
        protected async Task<OrderProductItem> DuplicateOrderItemAsync()
        {
            // Lets an override supply EditableOrderItem before the cast below reads it. The
            // returned value is discarded.
            await GetOrderItemAsync();
            var productPackage = await GetProductPackageAsync();
            // Item type and unit come from the current item and package; the new item starts at
            // quantity 0M.
            var editableOrderItems = await _editableOrderDraft.CreateNewEditableOrderItemsAsync(new List<EditableOrderItemCreatingData> { new EditableOrderItemCreatingData(BlProduct, ((EditableStandardOrderItem)EditableOrderItem).Type.BlCodelistItem, productPackage.BlProductPackage, 0M) });
            // The cast relies on CreateOrderProductItem returning OrderProductItem for a standard
            // item type.
            var orderItem = (OrderProductItem) Create(BlOrderProduct, _editableOrderDraft, editableOrderItems.First(), UpdateIdentifierAction, CheckIsInventoryEditingEnabledAction);
            OnDuplicated(orderItem);
            return orderItem;

        }

        /// <summary>
        /// Tear-down in order: remove the item from the draft and from inventory, detach handlers
        /// before Dispose, raise the ordered change, then clear the item and all three caches. Only
        /// after that is the identifier recomputed. Removed is posted even when there was no item.
        /// </summary>
        protected async Task RemoveOrderItemAsync()
        {
            if (EditableOrderItem != null)
            {
                await _editableOrderDraft.RemoveOrderItemAsync(EditableOrderItem);
                await RemoveInventoryAsync();

                UnHookEditableOrderItemEvents();
                EditableOrderItem.Dispose();
                await RaiseOrderedChangedIfNeededAsync();
                EditableOrderItem = null;
                EditableDeliverySchedule = (IsInitialized: false, Result: null);
                ApplicablePercentageManualDiscount = (IsInitialized: false, Result: null);
                ApplicableSpecialPriceManualDiscount = (IsInitialized: false, Result: null);
                // With EditableOrderItem null, SetIdentifier keeps only the product id, so "42_7"
                // becomes "42".
                await UpdateIdentifierAsync();
                // With the item gone, this validation refresh does nothing.
                await RefreshItemValidationAsync();
                // Set through the property, so leaving Inventory raises
                // IsAutomaticallyEnteredChanged. Quantity reads null from here on.
                QuantityFilledVia = QuantityFilledVia.None;

                // The quick-entry presenter belongs to the removed item, so it is disposed and
                // dropped.
                if (FieldsPresenter != null)
                {
                    FieldsPresenter.Dispose();
                    FieldsPresenter = null;
                }
            }
            OnRemoved(this);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Null when there is no item.
        /// </summary>
        public virtual async Task<decimal?> GetTrendAsync()
        {
            return EditableOrderItem != null ? await EditableOrderItem.GetOrderTrendAsync() : (decimal?)null;
        }

        public async Task<EditableOrderItem> GetEditableOrderItemAsync()
        {
            return await GetOrderItemAsync();
        }

        /// <summary>
        /// Fills the cache lazily: from the item's unit when an item exists, otherwise from
        /// GetUnitOfMeasurementAsync. The UnitChanged handler clears the cache so the next call
        /// reads the new unit.
        /// </summary>
        public async Task<ProductPackage> GetProductPackageAsync()
        {
            if (_productPackage == null)
            {
                if (EditableOrderItem != null)
                {
                    _productPackage = await EditableOrderItem.GetUnitAsync();
                }
                else
                {
                    _productPackage = await GetUnitOfMeasurementAsync();
                }
            }

            return _productPackage;
        }

        /// <summary>
        /// Builds exactly the configured number of rows and numbers them from 1. When history is
        /// shorter, the extra rows get null data. For example, a count of 3 with two history
        /// entries gives rows 1 and 2 with data and row 3 with null. A count of 0 or no draft gives
        /// an empty collection.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalOrderProductItemData>> GetHistoricalOrderDataAsync()
        {
            var historicalOrderItemsData = new List<HistoricalOrderProductItemData>();

            if (_editableOrderDraft != null)
            {
                var countOfHistoricalQuantities = await _editableOrderDraft.Configuration.GetHistoricalQuantitiesCountAsync();
                if (countOfHistoricalQuantities > 0)
                {
                    var orderDataCollectionPresenter = await GetHistoricalOrderProductDataAsync();
                    for (var i = 0; i < countOfHistoricalQuantities; i++)
                    {
                        historicalOrderItemsData.Add(new HistoricalOrderProductItemData(orderDataCollectionPresenter.ElementAtOrDefault(i), i + 1));
                    }
                }
            }

            return new CollectionPresenter<HistoricalOrderProductItemData>(historicalOrderItemsData);
        }

        /// <summary>
        /// Prices the product for the order's customer and the draft's wholesaler and sales team.
        /// The lambda assigns result, which is read only after the await.
        /// </summary>
        public async Task<decimal> GetBasePriceAsync()
        {
            var result = default(decimal);
            var pricingDate = await _editableOrderDraft.GetPricingDateAsync();
            // The pricing date is read before the scheduled work.
            await CustomTaskScheduler.Schedule(() => result = BlProduct.GetBasePrice(_editableOrderDraft.BlOrder.Customer, _editableOrderDraft.BlOrderDraft.Wholesaler, pricingDate, _editableOrderDraft.BlOrderDraft.SalesTeam));

            return result;
        }

        /// <summary>
        /// Returns only the quantity converted to the current unit. It is 0 when no direct
        /// warehouse stocks the product.
        /// </summary>
        public async Task<decimal> GetWarehouseAvailableQuantityInCurrentUnitAsync()
        {
            return (await GetDirectWarehouseAvailabilityAsync()).Item2;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetAvailableItemTypesAsync()
        {
            return await _editableOrderDraft.GetAvailableOrderRowTypesAsync(this);
        }

        /// <summary>
        /// A row without an item counts as valid.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            return (EditableOrderItem != null) ? await EditableOrderItem.GetValidationStatusAsync() : ValidationStatus.IsValid;
        }

        /// <summary>
        /// Empty collection when there is no item.
        /// </summary>
        public async Task<CollectionPresenter<OrderItemValidationResult>> GetFailedValidationsAsync(CultureInfo culture)
        {
            var result = new CollectionPresenter<OrderItemValidationResult>(new List<OrderItemValidationResult>());
            if (EditableOrderItem != null)
            {
                result = await EditableOrderItem.GetFailedValidationsAsync(culture);
            }
            return result;
        }

        /// <summary>
        /// Disposes any earlier presenter before creating the next one, so only the most recently
        /// returned presenter stays usable. RemoveOrderItemAsync and Dispose also dispose it.
        /// </summary>
        public async Task<EditableOrderItemQuickEntryFieldsPresenter> GetQuickEntryFieldsAsync(IOrderItemFieldLabelFormatter formatter)
        {
            if (FieldsPresenter != null)
            {
                FieldsPresenter.Dispose();
            }

            FieldsPresenter = await EditableOrderItemQuickEntryFieldsPresenter.CreatePresenterAsync(_editableOrderDraft, this, formatter);
            return FieldsPresenter;
        }

        /// <summary>
        /// Uses the held item when the caller passes null.
        /// </summary>
        public override async Task<CollectionPresenter<OrderProductAdditionalInfo>> GetAdditionalInfoAsync(IAdditionalInfoFormater additionalInfoFormater, EditableOrderItem editableOrderItem)
        {
            return await base.GetAdditionalInfoAsync(additionalInfoFormater, editableOrderItem ?? EditableOrderItem);
        }

        #endregion

        #region Methods for internal & more tight inheritance usage

        /// <summary>
        /// Does nothing in this base class. Subclasses override it to write the quantity and its
        /// source, and SetInventoryAsync relies on it to store the derived quantity.
        /// </summary>
        internal virtual async Task SetOrderItemQuantityViaAsync(decimal? quantity, QuantityFilledVia quantityFilledVia) { }

        /// <summary>
        /// Reads the item's reserved decimal on the scheduler. The ?. makes the result null when
        /// there is no item.
        /// </summary>
        internal async Task<decimal?> GetDecimalReservedAsync()
        {
            decimal? result = null;
            await CustomTaskScheduler.Schedule(() => result = EditableOrderItem?.BlEditableOrderItem.DecimalField);

            return result;
        }

        /// <summary>
        /// Reads the item's reserved integer on the scheduler; null when there is no item.
        /// </summary>
        internal async Task<int?> GetIntegerReservedAsync()
        {
            int? result = null;
            await CustomTaskScheduler.Schedule(() => result = EditableOrderItem?.BlEditableOrderItem.IntegerField);

            return result;
        }

        /// <summary>
        /// Both the per-row flag and the user's quick-order inventory option must be true.
        /// </summary>
        internal async Task<bool> GetIsInventoryEditingEnabledAsync()
        {
            return _isInventoryEditingEnabled && await ApplicationSessionContext.Instance.CurrentUser.Configuration.IsQuickOrderInventoryFieldAvailableAsync();
        }

        /// <summary>
        /// Throws InvalidOperationException when the user's configuration hides the manual discount
        /// field. Otherwise it returns the cached lookup, and a cached null is not searched again
        /// until RemoveOrderItemAsync resets the cache.
        /// </summary>
        internal async Task<ApplicableManualDiscount> GetPercentageManualDiscountAsync()
        {
            if (!await ApplicationSessionContext.Instance.CurrentUser.Configuration.IsQuickOrderManualDiscountFieldAvailableAsync())
            {
                throw new InvalidOperationException();
            }

            // calculates actually applicable manual discount at most once per item, otherwise gets the value from last retrievement
            if (!ApplicablePercentageManualDiscount.IsInitialized)
            {
                var result = await GetApplicablePercentageManualDiscountAsync();

                // Writing single tuple members works because the ValueTuple is a mutable,
                // non-readonly field of this object.
                ApplicablePercentageManualDiscount.IsInitialized = true;
                ApplicablePercentageManualDiscount.Result = result;
            }

            return ApplicablePercentageManualDiscount.Result;
        }

        /// <summary>
        /// Unlike the percentage getter, this makes no configuration check before using the cache.
        /// </summary>
        internal async Task<ApplicableManualDiscount> GetSpecialPriceManualDiscountAsync()
        {
            // calculates actually applicable manual discount at most once per item, otherwise gets the value from last retrievement
            if (!ApplicableSpecialPriceManualDiscount.IsInitialized)
            {
                var result = await GetApplicableSpecialPriceManualDiscountAsync();

                ApplicableSpecialPriceManualDiscount.IsInitialized = true;
                ApplicableSpecialPriceManualDiscount.Result = result;
            }

            return ApplicableSpecialPriceManualDiscount.Result;
        }

        /// <summary>
        /// Matches by AppliedDiscountInternalId. It returns false when there is no item, because
        /// the list is then empty.
        /// </summary>
        internal async Task<bool> GetIsDiscountAppliedAsync(int discountId)
        {
            return (await GetAppliedDiscountsAsync()).Any(x => x.AppliedDiscountInternalId == discountId);
        }

        internal async Task<CollectionPresenter<AppliedDiscount>> GetAppliedDiscountsAsync()
        {
            var result = new CollectionPresenter<AppliedDiscount>(new List<AppliedDiscount>());
            if (EditableOrderItem != null)
            {
                result = await EditableOrderItem.GetAppliedDiscountsAsync();
            }
            return result;
        }

        /// <summary>
        /// Throws unless inventory editing is enabled. It stores the inventory in the current unit.
        /// Under the AllocateInventoryAscendingRemainderQuantityFirst option, and only for a
        /// quantity not entered by hand, it also derives the order quantity from the par level.
        /// Additional product info is refreshed on every path that does not throw.
        /// </summary>
        internal async Task SetInventoryAsync(decimal? inventory)
        {
            if (!await GetIsInventoryEditingEnabledAsync())
            {
                throw new InvalidOperationException();
            }

            var inventoryParLevelConfiguration = default(QuickOrderEntryInventoryCaptureOption);
            var orderProductInventory = default(CustomerOrderProductInventory);
            var productPackage = await GetProductPackageAsync();
            // The configuration read, the inventory record lookup and the Set call run together on
            // the scheduler. The captured values are used after the await.
            await CustomTaskScheduler.Schedule(() =>
            {
                inventoryParLevelConfiguration = ApplicationSessionContext.Instance.CurrentUser.BlUser.Configuration.QuickOrderEntryInventoryCapture;
                orderProductInventory = _orderProduct.Inventory;
                orderProductInventory.Set(productPackage.BlProductPackage, inventory);
            });

            if (inventoryParLevelConfiguration == QuickOrderEntryInventoryCaptureOption.AllocateInventoryAscendingRemainderQuantityFirst)
            {
                // inventory never overwrites manually entered quantities
                if (!QuantityFilledVia.Equals(QuantityFilledVia.Manually))
                {
                    if (inventory is decimal value)
                    {
                        decimal? customerProductParLevel = null;
                        await CustomTaskScheduler.Schedule(() => customerProductParLevel = BlOrderProduct.GetInventoryParLevel());
                        // Without a par level the order quantity is left unchanged.
                        if (customerProductParLevel != null)
                        {
                            // Par level minus the inventory converted by the inventory unit's
                            // quantity, clamped at zero. For example, par 24 and inventory 2 in a
                            // unit of 6 gives 24 - 12 = 12, while inventory 5 gives -6, which
                            // becomes 0.
                            var newQuantity = customerProductParLevel.Value - value * (decimal)orderProductInventory.UnitQty.Value;
                            await SetOrderItemQuantityViaAsync(newQuantity > 0 ? newQuantity : decimal.Zero, QuantityFilledVia.Inventory);
                            // Raised after the quantity is written, so listeners read the new
                            // value.
                            OnQuantityUpdated();
                        }
                    }
                    else if (EditableOrderItem != null) 
                    {
                        // nullifying quantity, if editing inventory to empty value
                        await SetOrderItemQuantityViaAsync(null, QuantityFilledVia.Inventory);
                        OnQuantityUpdated();
                    }
                }
            }

            await UpdateAdditionalProductInfo();
        }

        /// <summary>
        /// Throws when the user's inventory field option is off. Returns null when this row does
        /// not allow inventory editing.
        /// </summary>
        internal async Task<decimal?> GetInventoryAsync()
        {
            if (!await ApplicationSessionContext.Instance.CurrentUser.Configuration.IsQuickOrderInventoryFieldAvailableAsync())
            {
                throw new InvalidOperationException();
            }

            decimal? result = null;

            if (await GetIsInventoryEditingEnabledAsync())
            {
                await CustomTaskScheduler.Schedule(() => result = _orderProduct.Inventory.Quantity);
            }

            return result;
        }

        /// <summary>
        /// Throws when the draft does not allow delivery schedules. It loads the item's schedules
        /// once and keeps the first one. A missing first schedule is cached as null too, so the
        /// date stays null until removal or a bulk update that carries a delivery date resets the
        /// cache.
        /// </summary>
        internal async Task<DateTime?> GetDeliveryDateAsync()
        {
            if (!_editableOrderDraft.IsAllowedDeliverySchedule)
            {
                throw new InvalidOperationException();
            }

            DateTime? result = null;

            if (EditableOrderItem != null)
            {
                // calculates actually applicable delivery date at most once per item, otherwise gets the value from last retrievement
                if (!EditableDeliverySchedule.IsInitialized)
                {
                    await CustomTaskScheduler.Schedule(delegate
                    {
                        EditableOrderItem.BlEditableOrderItem.DeliverySchedules.LoadItems();
                        EditableDeliverySchedule.Result = EditableOrderItem.BlEditableOrderItem.DeliverySchedules.FirstOrDefault();
                    });
                    // Set after the scheduled load, so a load that throws leaves the cache
                    // uninitialized and the next call tries again.
                    EditableDeliverySchedule.IsInitialized = true;
                }

                if (EditableDeliverySchedule.Result != null)
                {
                    result = EditableDeliverySchedule.Result.DeliveryDate;
                }
            }

            return result;
        }

        /// <summary>
        /// The flag changes on any new value. The event is raised only when the value really
        /// changed and the user's inventory field option is on.
        /// </summary>
        internal async Task SetIsInventoryEditingEnabledAsync(bool newValue)
        {
            if (newValue != _isInventoryEditingEnabled)
            {
                _isInventoryEditingEnabled = newValue;
                if (await ApplicationSessionContext.Instance.CurrentUser.Configuration.IsQuickOrderInventoryFieldAvailableAsync()) // here we notify the view about possible inventory field show/hide only if the field config option is true
                {
                    OnInventoryEditingEnabledChanged();
                }
            }
        }

        /// <summary>
        /// Rebinds the row to the draft's current item instance with the same internal id, then
        /// rewires the events and takes new callbacks from the list presenter. First throws
        /// InvalidOperationException when no matching item exists, and the cast requires a standard
        /// item.
        /// </summary>
        internal async Task RefreshAsync(QuickOrderProductListPresenter quickOrderProductListPresenter)
        {
            if (EditableOrderItem != null)
            {
                UnHookEditableOrderItemEvents();
                var orderItems = await _editableOrderDraft.GetActualOrderItemsForProductAsync(BlProduct);
                EditableOrderItem = (EditableStandardOrderItem) orderItems.First(x => x.OrderItemInternalId.Equals(EditableOrderItem.OrderItemInternalId));
                UnHookEditableOrderItemEvents();
                HookEditableOrderItemEvents();
            }

            UpdateIdentifierAction = quickOrderProductListPresenter.UpdateProductIdentifierAsync;
            CheckIsInventoryEditingEnabledAction = quickOrderProductListPresenter.CheckIsOrderProductItemFirst;
            // Re-evaluated without raising InventoryEditingEnabled.
            _isInventoryEditingEnabled = CheckIsInventoryEditingEnabledAction(this);
        }

        /// <summary>
        /// Runs base disposal first, then detaches the item events and disposes the quick-entry
        /// presenter. EditableOrderItem itself is not disposed here.
        /// </summary>
        internal override void Dispose()
        {
            base.Dispose();

            UnHookEditableOrderItemEvents();
            FieldsPresenter?.Dispose();
        }

        #endregion

        #region API

        /// <summary>
        /// Writes the reserved integer into the business item on the scheduler, then re-runs all
        /// item validation. GetOrderItemAsync runs first so an override can supply
        /// EditableOrderItem before it is used.
        /// </summary>
        internal async Task SetIntegerReservedAsync(int? value)
        {
            await GetOrderItemAsync();
            await CustomTaskScheduler.Schedule(() =>
                                              {
                                                  EditableOrderItem.BlEditableOrderItem.IntegerField = value;
                                              });
            await RefreshItemValidationAsync();
        }

        /// <summary>
        /// Same flow as the integer setter, but for the reserved decimal field.
        /// </summary>
        internal async Task SetDecimalReservedAsync(decimal? value)
        {
            await GetOrderItemAsync();
            await CustomTaskScheduler.Schedule(() =>
                                              {
                                                  EditableOrderItem.BlEditableOrderItem.DecimalField = value;
                                              });
            await RefreshItemValidationAsync();
        }

        /// <summary>
        /// Attaches the item created by a bulk insert. It marks the quantity manual when one was
        /// given, rewires events, recomputes the identifier to include the new item id, and raises
        /// the ordered change.
        /// </summary>
        internal async Task ReinitAfterBulkInsertNewOrderItemAsync(EditableStandardOrderItem editableOrderItem, decimal? quantity)
        {
            EditableOrderItem = editableOrderItem;
            UpdateQuantityFilledVia(quantity);
            UnHookEditableOrderItemEvents();
            HookEditableOrderItemEvents();
            await UpdateIdentifierAsync();
            await RaiseOrderedChangedIfNeededAsync();
        }

        /// <summary>
        /// The delivery-schedule cache is cleared only when a date was written, so the next
        /// GetDeliveryDateAsync reloads it. _isOrdered is set directly: null or 0 means not
        /// ordered, 2.5 means ordered. No ordered-change event is raised here.
        /// </summary>
        internal async Task ReinitAfterBulkUpdateAsync(decimal? quantity, DateTime? deliveryDate)
        {
            if (deliveryDate != null)
            {
                EditableDeliverySchedule = (IsInitialized: false, Result: null);
            }

            UpdateQuantityFilledVia(quantity);

            _isOrdered = quantity != null && quantity.Value > 0M;
        }

        /// <summary>
        /// Finds the first direct warehouse where the product is available, then that warehouse's
        /// packaged availability for this product. It converts the stock quantity into the current
        /// unit. It returns (null, 0) when no warehouse or availability is found.
        /// </summary>
        internal async Task<(ProductAvailability WarehouseAvailability, decimal QuantityInUnits)> GetDirectWarehouseAvailabilityAsync()
        {
            var warehouseQtyInUnits = default(decimal);
            var warehouseAvailability = null as ProductAvailability;
            // All business-layer loading happens inside one scheduled lambda. The results come out
            // through the captured locals.
            await CustomTaskScheduler.Schedule(() =>
            {
                var warehouses = new WarehouseCollection();
                var warehouseFilter = new WarehouseCollectionFilterBuilder();
                warehouseFilter.FilterWarehousesWhereProductIsAvailable(BlProduct);
                warehouseFilter.FilterWarehousesWithType(WarehouseType.DirectWarehouse);
                warehouses.LoadItems(warehouseFilter);
                var warehouse = warehouses.FirstOrDefault();

                if (warehouse != null)
                {
                    var productAvailabilities = warehouse.ProductAvailabilities;
                    var filterBuilder = new ProductAvailabilityCollectionFilterBuilder();
                    filterBuilder.FilterAvailabilitiesProductsWithPackage();

                    productAvailabilities.LoadItems(filterBuilder);

                    var productAvailability = productAvailabilities.GetProductAvailability(BlProduct.ProductInternalId);

                    if (productAvailability != null)
                    {
                        warehouseAvailability = ProductAvailability.Create(productAvailability, warehouse);
                    }
                }
            });

            var productPackage = await GetProductPackageAsync();
            if (warehouseAvailability != null)
            {
                if (BlProduct.IsWithFractionalQuantity)
                {
                    // Fractional products round to 3 decimals, for example 25 pieces in a 6-piece
                    // package give 4.167.
                    warehouseQtyInUnits = Math.Round(warehouseAvailability.Quantity / (decimal)productPackage.Qty, 3);
                }
                else
                {
                    // Other products round to whole units, and midpoints round to even. For
                    // example, 25 pieces per 6 give 4, and 15 pieces per 6 (2.5) give 2.
                    warehouseQtyInUnits = Math.Round(warehouseAvailability.Quantity / (decimal)productPackage.Qty, 0);
                }
            }

            return (WarehouseAvailability: warehouseAvailability, QuantityInUnits: warehouseQtyInUnits);
        }

        /// <summary>
        /// A null quantity leaves the source as it is, so a bulk call without a quantity keeps an
        /// inventory-derived or None state.
        /// </summary>
        private void UpdateQuantityFilledVia(decimal? quantity)
        {
            if (quantity != null)
            {
                QuantityFilledVia = QuantityFilledVia.Manually;
            }
        }

        protected virtual void OnValuesChanged()
        {
            var handler = ValuesChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnPackageChanged()
        {
            var handler = PackageChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnHistoricalDataChanged()
        {
            var handler = HistoricalDataChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnPercentageDiscountsChanged()
        {
            var handler = PercentageDiscountChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnSpecialPriceDiscountsChanged()
        {
            var handler = SpecialPriceDiscountChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnValidationStatusChanged()
        {
            var handler = ValidationStatusChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnFailedValidationsChanged()
        {
            var handler = FailedValidationsChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnQuantityUpdated()
        {
            var handler = QuantityUpdated;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Requires an item with a strictly positive quantity.
        /// </summary>
        private bool GetIsOrderProductItemOrdered()
        {
            return EditableOrderItem != null && EditableOrderItem.Quantity > 0M;
        }

        private void OnInventoryEditingEnabledChanged()
        {
            var handler = InventoryEditingEnabled;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        private void OnQuantityIsAutomaticallyEnteredChanged()
        {
            var handler = IsAutomaticallyEnteredChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Delegates to the inherited HandleIsOrderedChanged.
        /// </summary>
        protected async Task RaiseOrderedChangedIfNeededAsync()
        {
            await HandleIsOrderedChanged();
        }

        /// <summary>
        /// Sorts by ascending Priority and takes the first non-surcharge percentage discount whose
        /// minimum is null or at most 0, or which has a restricted value set. For example, if
        /// priority 1 has a 5% minimum and priority 2 has none, priority 2 is returned.
        /// EditableOrderItem must be set.
        /// </summary>
        protected async Task<ApplicableManualDiscount> GetPercentageApplicableManualDiscountAsync()
        {
            // consider only percentage manual discount
            return (await EditableOrderItem.GetApplicableManualDiscountsInternalAsync()).OrderBy(x => x.Priority)
                .FirstOrDefault(
                    x => x.IsSurcharge == false && x.Type == DiscountType.PercentageDiscount 
                         && (x is ApplicableManualPercentageDiscount percentageDiscount && (percentageDiscount.MinMaxRange.Minimum == null || percentageDiscount.MinMaxRange.Minimum <= 0m)
                             || x is ApplicableManualPercentageDiscountWithRestrictedValue));
        }

        /// <summary>
        /// Same selection as the percentage filter, but for special-price discounts.
        /// </summary>
        protected async Task<ApplicableManualDiscount> GetSpecialPriceApplicableManualDiscountAsync()
        {
            // consider only spec price manual discount
            return (await EditableOrderItem.GetApplicableManualDiscountsInternalAsync()).OrderBy(x => x.Priority)
                .FirstOrDefault(
                    x => x.IsSurcharge == false && x.Type == DiscountType.SpecialPrice
                        && (x is ApplicableManualSpecialPrice specialPrice && (specialPrice.MinMaxRange.Minimum == null || specialPrice.MinMaxRange.Minimum <= 0m)
                            || x is ApplicableManualSpecialPriceWithRestrictedValue));
        }

        /// <summary>
        /// Looks up the applicable percentage discount again. If it differs from the cached one,
        /// the old discount's value is cleared, and a free value moves to the new discount when
        /// both are free-value kinds, the new one is empty and its range accepts the old value.
        /// Restricted-value discounts are only cleared. The cached Result is then replaced,
        /// IsInitialized is left as it is, and PercentageDiscountChanged is raised.
        /// </summary>
        protected async Task ChangePercentageManualDiscountAsync()
        {
            var foundDiscount = await GetApplicablePercentageManualDiscountAsync();
            // A null cached result always enters this branch, so the event fires again even when
            // nothing was found.
            if (ApplicablePercentageManualDiscount.Result == null || !ApplicablePercentageManualDiscount.Result.Equals(foundDiscount))
            {
                // Preserve previous entered value for the same kind of discount
                if (foundDiscount != null && ApplicablePercentageManualDiscount.Result != null)
                {
                    if (ApplicablePercentageManualDiscount.Result.HasSetOfAllowedValues)
                    {
                        await ((ApplicableManualPercentageDiscountWithRestrictedValue)ApplicablePercentageManualDiscount.Result).SetPercentageDiscountAsync(null);
                    }
                    else
                    {
                        // Read before clearing, because clearing overwrites it.
                        var oldPcnt = ((ApplicableManualPercentageDiscount)ApplicablePercentageManualDiscount.Result).PercentageDiscount;
                        await ((ApplicableManualPercentageDiscount)ApplicablePercentageManualDiscount.Result).SetPercentageDiscountAsync(null);
                        if (!foundDiscount.HasSetOfAllowedValues)
                        {
                            var discount = (ApplicableManualPercentageDiscount)foundDiscount;
                            // For example, an old 10% moves over only if the new discount has no
                            // value yet and its range accepts 10.
                            if (!discount.PercentageDiscount.HasValue && discount.MinMaxRange.IsInRange(oldPcnt))
                            {
                                await discount.SetPercentageDiscountAsync(oldPcnt);
                            }
                        }
                    }
                }
                else if (foundDiscount == null && ApplicablePercentageManualDiscount.Result != null)
                {
                    if (ApplicablePercentageManualDiscount.Result.HasSetOfAllowedValues)
                    {
                        await ((ApplicableManualPercentageDiscountWithRestrictedValue)ApplicablePercentageManualDiscount.Result).SetPercentageDiscountAsync(null);
                    }
                    else
                    {
                        await ((ApplicableManualPercentageDiscount)ApplicablePercentageManualDiscount.Result).SetPercentageDiscountAsync(null);
                    }
                }

                ApplicablePercentageManualDiscount.Result = foundDiscount;

                OnPercentageDiscountsChanged();
            }
        }

        /// <summary>
        /// Special-price version of the percentage flow above. A free special price carries over
        /// under the same conditions, and the cached Result is replaced before
        /// SpecialPriceDiscountChanged is raised.
        /// </summary>
        protected async Task ChangeSpecialPriceManualDiscountAsync()
        {
            var foundDiscount = await GetApplicableSpecialPriceManualDiscountAsync();
            if (ApplicableSpecialPriceManualDiscount.Result == null || !ApplicableSpecialPriceManualDiscount.Result.Equals(foundDiscount))
            {
                // Preserve previous entered value for the same kind of discount
                if (foundDiscount != null && ApplicableSpecialPriceManualDiscount.Result != null)
                {
                    if (ApplicableSpecialPriceManualDiscount.Result.HasSetOfAllowedValues)
                    {
                        await ((ApplicableManualSpecialPriceWithRestrictedValue)ApplicableSpecialPriceManualDiscount.Result).SetSpecialPriceAsync(null);
                    }
                    else
                    {
                        // Despite its name, this holds the old special price.
                        var oldPcnt = ((ApplicableManualSpecialPrice)ApplicableSpecialPriceManualDiscount.Result).SpecialPrice;
                        await ((ApplicableManualSpecialPrice)ApplicableSpecialPriceManualDiscount.Result).SetSpecialPriceAsync(null);
                        if (!foundDiscount.HasSetOfAllowedValues)
                        {
                            var discount = (ApplicableManualSpecialPrice)foundDiscount;

                            if (!discount.SpecialPrice.HasValue && discount.MinMaxRange.IsInRange(oldPcnt))
                            {
                                await discount.SetSpecialPriceAsync(oldPcnt);
                            }
                        }
                    }
                }
                else if (foundDiscount == null && ApplicableSpecialPriceManualDiscount.Result != null)
                {
                    if (ApplicableSpecialPriceManualDiscount.Result.HasSetOfAllowedValues)
                    {
                        await ((ApplicableManualSpecialPriceWithRestrictedValue)ApplicableSpecialPriceManualDiscount.Result).SetSpecialPriceAsync(null);
                    }
                    else
                    {
                        await ((ApplicableManualSpecialPrice)ApplicableSpecialPriceManualDiscount.Result).SetSpecialPriceAsync(null);
                    }
                }

                ApplicableSpecialPriceManualDiscount.Result = foundDiscount;

                OnSpecialPriceDiscountsChanged();
            }
        }

        /// <summary>
        /// Hands UpdateItemIdentifier to the owner's callback, which chooses when to run it.
        /// UpdateIdentifierAction must be set.
        /// </summary>
        protected async Task UpdateIdentifierAsync()
        {
            await UpdateIdentifierAction((UpdateItemIdentifier));
        }

        /// <summary>
        /// Recomputes the identifier and raises UniqueIdentifierChanged only when it differs. The
        /// pair is returned either way.
        /// </summary>
        private (string OldValue, string NewValue) UpdateItemIdentifier()
        {
            var oldIdentifier = _uniqueIdentifier;
            SetIdentifier();
            if (oldIdentifier != UniqueIdentifier)
            {
                OnUniqueIdentifierChanged((oldIdentifier, UniqueIdentifier));
            }

            return (oldIdentifier, UniqueIdentifier);
        }

        /// <summary>
        /// Gives productId when there is no item, otherwise productId_orderItemId.
        /// </summary>
        private void SetIdentifier()
        {
            _uniqueIdentifier = EditableOrderItem != null ? $"{_orderProduct.ProductInternalId}_{EditableOrderItem.OrderItemInternalId}" : $"{_orderProduct.ProductInternalId}";
        }

        #endregion

        #region Event handlers

        // ReSharper disable once InconsistentNaming

        private void HandleOnEditableOrderItemTrendChanged(object sender, EventArgs e)
        {
            OnTrendChanged();
        }

        /// <summary>
        /// Forwards the item's combined change as AppliedDiscountChanged.
        /// </summary>
        private void HandleOnEditableOrderItemPercentageAndAppliedDiscounts(object sender, EventArgs e)
        {
            OnPercentageAndAppliedDiscountsChanged();
        }

        /// <summary>
        /// Announces both discount kinds because the set of applicable discounts changed. The
        /// cached results are not looked up again here. Being async void, exceptions after the
        /// await do not return to the raising item.
        /// </summary>
        private async void HandleOnEditableOrderItemOnApplicableManualDiscountsChanged(object sender, EventArgs e)
        {
            OnPercentageDiscountsChanged();
            OnSpecialPriceDiscountsChanged();
            await UpdateAdditionalProductInfo();
        }

        /// <summary>
        /// Finds the changed discount in both caches by Equals, swaps in the received instance and
        /// raises the matching event. A discount equal to both caches raises both events and
        /// refreshes the additional info twice.
        /// </summary>
        private async void HandleOnEditableOrderItemOnApplicableManualDiscountValueChanged(object sender, ApplicableManualDiscount e)
        {
            if (ApplicablePercentageManualDiscount.IsInitialized && ApplicablePercentageManualDiscount.Result != null && ApplicablePercentageManualDiscount.Result.Equals(e))
            {
                ApplicablePercentageManualDiscount.Result = e;
                OnPercentageDiscountsChanged();
                await UpdateAdditionalProductInfo();
            }

            if (ApplicableSpecialPriceManualDiscount.IsInitialized && ApplicableSpecialPriceManualDiscount.Result != null && ApplicableSpecialPriceManualDiscount.Result.Equals(e))
            {
                ApplicableSpecialPriceManualDiscount.Result = e;
                OnSpecialPriceDiscountsChanged();
                await UpdateAdditionalProductInfo();
            }
        }

        /// <summary>
        /// Any QuantityChanged from the item marks the quantity Manually. The setter raises
        /// IsAutomaticallyEnteredChanged when this leaves Inventory.
        /// </summary>
        protected async void HandleOnQuantityUpdated(object sender, EventArgs e)
        {
            QuantityFilledVia = QuantityFilledVia.Manually;
            OnQuantityUpdated();
            OnQuantityOrUnitWasChanged();
            await RaiseOrderedChangedIfNeededAsync();
        }

        private void HandleOnFailedValidationsChanged(object sender, EventArgs e)
        {
            OnFailedValidationsChanged();
        }

        private void HandleOnValidationStatusChanged(object sender, EventArgs e)
        {
            OnValidationStatusChanged();
        }

        /// <summary>
        /// Forwards straight to ReservedDecimalUpdated without a separate On method.
        /// </summary>
        private void HandleOnReservedDecimalValueChanged(object sender, EventArgs e)
        {
            var handler = ReservedDecimalUpdated;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Forwards straight to ReservedIntegerUpdated in the same way.
        /// </summary>
        private void HandleOnReservedIntegerValueChanged(object sender, EventArgs e)
        {
            var handler = ReservedIntegerUpdated;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Posts ValuesChanged first, then refreshes the additional product info.
        /// </summary>
        private async void HandleOnEditableOrderItemValuesChanged(object sender, EventArgs e)
        {
            OnValuesChanged();
            await UpdateAdditionalProductInfo();
        }

        /// <summary>
        /// Clears the cached package before posting PackageChanged, so listeners that re-read the
        /// unit get the new one.
        /// </summary>
        private async void HandleOnEditableOrderItemOnUnitChanged(object sender, EventArgs e)
        {
            _productPackage = null;
            OnPackageChanged();
            OnQuantityOrUnitWasChanged();
            await UpdateAdditionalProductInfo();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A missing or standard item becomes OrderProductItem, Campaign and CampaignCondition
        /// become CampaignOrderProductItem, and any other type becomes RejectedOrderProductItem.
        /// Each branch casts to the matching editable subtype, so a mismatch throws
        /// InvalidCastException.
        /// </summary>
        private static OrderProductItemBase CreateOrderProductItem(BusinessLayer.Documents.Orders.OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, EditableOrderItem editableOrderItem, 
            Func<Func<(string OldValue, string NewValue)>, Task> updateIdentifier, Func<OrderProductItemBase, bool> checkIsInventoryEditingEnabledAction)
        {
            // In this case we create for example a 
            // - Sales order product list item
            // - Sales order product item
            // - Sales order campaign product item

            OrderProductItemBase orderProductItem;

            // The null test comes first so ItemType is never read from a missing item. A null item
            // is passed on to the constructor as null.
            if (editableOrderItem is null || editableOrderItem.ItemType.Type == OrderItemType.Standard) 
            {
                orderProductItem = new OrderProductItem(orderProduct, editableOrderDraft, (EditableStandardOrderItem)editableOrderItem, updateIdentifier, checkIsInventoryEditingEnabledAction);

            }
            else if (editableOrderItem.ItemType.Type == OrderItemType.Campaign || editableOrderItem.ItemType.Type == OrderItemType.CampaignCondition)
            {
                orderProductItem = new CampaignOrderProductItem(orderProduct, editableOrderDraft, (EditableCampaignOrderItem)editableOrderItem, updateIdentifier, checkIsInventoryEditingEnabledAction);
            }
            else
            {
                orderProductItem = new RejectedOrderProductItem(orderProduct, editableOrderDraft, (EditableRejectedOrderItem)editableOrderItem, updateIdentifier, checkIsInventoryEditingEnabledAction);
            }

            return orderProductItem;
        }

        #endregion
    }
}
