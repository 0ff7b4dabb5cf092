/*
 * Presents one standard (non-special) product row of an order draft and creates its editable order
 * item only when it is first needed. Until then, the item type, historical quantities and manual
 * discounts come from the draft's configuration and the first available item type. Type changes,
 * quantity changes, delivery date changes and a discount's own callback all call
 * CreateNewEditableOrderItemIfNeededAsync, which creates the item with zero quantity and hooks its
 * events. Two semaphores serialize item creation and quantity writes. Business-layer mutations run
 * through CustomTaskScheduler.Schedule, and after them the dependent discount, product info and
 * validation state is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Discounts;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Discounts;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;
using ManualPercentageDiscountDefinition = Ixritec.BusinessLayer.Discounts.ManualPercentageDiscountDefinition;
using ManualPercentageDiscountDefinitionWithRestrictedValue = Ixritec.BusinessLayer.Discounts.ManualPercentageDiscountDefinitionWithRestrictedValue;
using ManualSpecialPriceDiscountDefinition = Ixritec.BusinessLayer.Discounts.ManualSpecialPriceDiscountDefinition;
using ManualSpecialPriceDiscountDefinitionWithRestrictedValue = Ixritec.BusinessLayer.Discounts.ManualSpecialPriceDiscountDefinitionWithRestrictedValue;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderProductItem : OrderProductItemBase
    {
        /// <summary>
        /// Lets only one caller at a time check for and create the editable order item, so
        /// concurrent callers cannot each create a row in the draft.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreCreateEditableOrderItem;
        /// <summary>
        /// Serializes quantity writes so the unsubscribe, set and resubscribe sequence in
        /// SetOrderItemQuantityAsync does not interleave between calls.
        /// </summary>
        private readonly SemaphoreSlim _setQuantitySemaphoreSlim;

        /// <summary>
        /// Used when the caller supplies the identifier-update and inventory-editing callbacks;
        /// both base flags are passed as true, so the zero-quantity check and event hooking are
        /// enabled.
        /// </summary>
        internal OrderProductItem(
            BusinessLayer.Documents.Orders.OrderProduct orderProduct,
            EditableOrderDraft editableOrderDraft,
            EditableStandardOrderItem editableOrderItem,
            Func<Func<(string productId, string packageCode)>, Task> updateIdentifier,
            Func<OrderProductItemBase, bool> checkIsInventoryEditingEnabledAction)
            : this(
                orderProduct,
                editableOrderDraft,
                editableOrderItem,
                updateIdentifier,
                checkIsInventoryEditingEnabledAction,
                true,
                true)
        {
        }

        /// <summary>
        /// Used without callbacks; both are passed as null and both base flags as false, so the
        /// base neither hooks order item events nor checks for an earlier zero-quantity creation.
        /// </summary>
        internal OrderProductItem(
            BusinessLayer.Documents.Orders.OrderProduct orderProduct,
            EditableOrderDraft editableOrderDraft,
            EditableStandardOrderItem editableOrderItem)
            : this(
                orderProduct,
                editableOrderDraft,
                editableOrderItem,
                null,
                null,
                false,
                false)
        {
        }

        private OrderProductItem(
            BusinessLayer.Documents.Orders.OrderProduct orderProduct,
            EditableOrderDraft editableOrderDraft,
            EditableStandardOrderItem editableOrderItem,
            Func<Func<(string productId, string packageCode)>, Task> updateIdentifier,
            Func<OrderProductItemBase, bool> checkIsInventoryEditingEnabledAction,
            bool checkWhetherWasAlreadyCreatedWithZeroQuantity,
            bool hookOrderItemEvents)
            : base(
                orderProduct,
                editableOrderDraft,
                editableOrderItem,
                updateIdentifier,
                checkIsInventoryEditingEnabledAction,
                checkWhetherWasAlreadyCreatedWithZeroQuantity,
                hookOrderItemEvents)
        {
            _semaphoreCreateEditableOrderItem = new SemaphoreSlim(1);
            _setQuantitySemaphoreSlim = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Forces creation of the editable item before returning it, so callers of this override
        /// never receive null for a row that has no item yet.
        /// </summary>
        protected override async Task<EditableOrderItem> GetOrderItemAsync()
        {
            await CreateNewEditableOrderItemIfNeededAsync();
            return EditableOrderItem;
        }

        /// <summary>
        /// Filters the draft's previously ordered quantities by the current item type, which is the
        /// first available type when no editable item exists.
        /// </summary>
        protected override async Task<CollectionPresenter<HistoricalProductOrderData>> GetHistoricalOrderProductDataAsync()
        {
            var historicalOrderProductDatas = await _editableOrderDraft.Configuration.GetPreviousOrderedQuantitiesAsync(this);
            var type = await GetItemTypeAsync();
            return await GetHistoricalOrderDataFilteredByOrderItemType(type, historicalOrderProductDatas);
        }

        /// <summary>
        /// With an editable item, the discount comes from that item; without one, a suitable
        /// definition is chosen from the draft. In that case the item is created lazily when the
        /// discount is first used.
        /// </summary>
        protected override async Task<ApplicableManualDiscount> GetApplicableSpecialPriceManualDiscountAsync()
        {
            ApplicableManualDiscount applicableManualDiscount = null;

            if (EditableOrderItem != null)
            {
                applicableManualDiscount = await GetSpecialPriceApplicableManualDiscountAsync();
            }
            else
            {
                applicableManualDiscount = await GetSpecialPriceDiscountWithoutEditableOrderItemAsync();
            }

            return applicableManualDiscount;
        }

        /// <summary>
        /// Follows the same branching as the special-price variant, but for percentage discounts.
        /// </summary>
        protected override async Task<ApplicableManualDiscount> GetApplicablePercentageManualDiscountAsync()
        {
            ApplicableManualDiscount applicableManualDiscount = null;

            if (EditableOrderItem != null)
            {
                applicableManualDiscount = await GetPercentageApplicableManualDiscountAsync();
            }
            else
            {
                applicableManualDiscount = await GetPercentageDiscountWithoutEditableOrderItemAsync();
            }

            return applicableManualDiscount;
        }

        /// <summary>
        /// Forwards the quantity and its source unchanged, so it uses the same locking and event
        /// handling as manual entry.
        /// </summary>
        internal override async Task SetOrderItemQuantityViaAsync(decimal? quantity, QuantityFilledVia quantityFilledVia)
        {
            await SetOrderItemQuantityAsync(quantity, quantityFilledVia);
        }

        public override OrderProductItemType ItemType => OrderProductItemType.Standard;

        /// <summary>
        /// When no editable item exists, the first entry of the available item types is returned;
        /// First throws if that list is empty.
        /// </summary>
        public async Task<CodelistItem> GetItemTypeAsync()
        {
            CodelistItem orderStandardItemType;

            if (EditableOrderItem != null)
            {
                orderStandardItemType = ((EditableStandardOrderItem)EditableOrderItem).Type;
            }
            else
            {
                orderStandardItemType = (await GetAvailableItemTypesAsync()).First();
            }

            return orderStandardItemType;
        }

        /// <summary>
        /// A null type is rejected before anything is created. Otherwise the item is created even
        /// when the type turns out to be unchanged.
        /// </summary>
        public async Task SetItemTypeAsync(CodelistItem type)
        {
            if (type == null)
            {
                throw new ArgumentNullException();
            }

            await CreateNewEditableOrderItemIfNeededAsync();

            // Refreshing is skipped when the type is equal, so setting the same type twice does
            // not recompute discounts or raise the historical-data event.
            if (!type.Equals(((EditableStandardOrderItem)EditableOrderItem).Type))
            {
                // The business-layer type is written inside the scheduler; the refreshes below run
                // only after this write completes.
                await CustomTaskScheduler.Schedule(() =>
                {
                    ((EditableOrderStandardItemType)EditableOrderItem.BlEditableOrderItem.Type).Value = type.BlCodelistItem;
                });

                // The applicable manual discounts depend on the row type, so both kinds are
                // recomputed. The historical data is filtered by type, so its change event is
                // raised last.
                await ChangePercentageManualDiscountAsync();
                await ChangeSpecialPriceManualDiscountAsync();
                await UpdateAdditionalProductInfo();
                OnHistoricalDataChanged();
            }
        }

        public async Task RemoveAsync()
        {
            await RemoveOrderItemAsync();
        }

        public async Task<OrderProductItem> DuplicateAsync()
        {
            return await DuplicateOrderItemAsync();
        }

        /// <summary>
        /// Does nothing when the value is unchanged. A null quantity is recorded as filled via
        /// None, any other value as Manually; null is later stored as 0.
        /// </summary>
        internal async Task SetQuantityAsync(decimal? quantity)
        {
            if (quantity != Quantity)
            {
                await SetOrderItemQuantityAsync(quantity, quantity != null ? QuantityFilledVia.Manually : QuantityFilledVia.None);
            }
        }

        /// <summary>
        /// Delivery dates may be set only when the draft allows a delivery schedule; otherwise this
        /// throws before any state changes.
        /// </summary>
        internal async Task SetDeliveryDateAsync(DateTime? deliveryDate)
        {
            if (!_editableOrderDraft.IsAllowedDeliverySchedule)
            {
                throw new InvalidOperationException();
            }

            if (!await DeliveryDateEqualsAsync(deliveryDate))
            {
                // The item is created only when the date actually differs, so clearing an already
                // empty date on a row without an item creates nothing.
                await CreateNewEditableOrderItemIfNeededAsync();

                await CustomTaskScheduler.Schedule(() =>
                {
                    // The schedules are loaded before the previously tracked schedule is removed.
                    // The tracked entry is replaced by removing the old schedule and adding a new
                    // one rather than editing it in place.
                    EditableOrderItem.BlEditableOrderItem.DeliverySchedules.LoadItems();

                    if (EditableDeliverySchedule.Item2 != null)
                    {
                        EditableOrderItem.BlEditableOrderItem.DeliverySchedules.RemoveDeliverySchedule(
                            new[] { EditableDeliverySchedule.Item2 });
                        EditableDeliverySchedule.Item2 = null;
                    }

                    // A null date only removes the old schedule. For a non-null date, the new
                    // schedule carries the current quantity, or 0 when the quantity is null; for
                    // example, a quantity of null and a given date add one schedule with quantity
                    // 0.
                    if (deliveryDate != null)
                    {
                        EditableDeliverySchedule.Item2 = EditableOrderItem.BlEditableOrderItem.DeliverySchedules
                            .AddNewDeliverySchedule(
                                new List<EditableDeliveryScheduleCreatingData>()
                                {
                                    new EditableDeliveryScheduleCreatingData(deliveryDate.Value,
                                        Quantity.GetValueOrDefault())
                                }).First();
                    }
                });

                // Discounts, product info and validation depend on the delivery date, so they are
                // recomputed after the schedule change. The delivery date and base price change
                // notifications are raised last.
                await ChangePercentageManualDiscountAsync();
                await ChangeSpecialPriceManualDiscountAsync();
                await UpdateAdditionalProductInfo();
                await RefreshItemValidationAsync();
                OnDeliveryDateWasChanged();
                RaiseBasePriceLabelAndValueChangedEvent();
            }
        }

        /// <summary>
        /// Compares nullable dates with Equals, so two nulls count as equal and a null compared
        /// with any date counts as different.
        /// </summary>
        private async Task<bool> DeliveryDateEqualsAsync(DateTime? deliveryDate)
        {
            var deliveryScheduleDate = await GetDeliveryDateAsync();

            return deliveryDate.Equals(deliveryScheduleDate);
        }

        /// <summary>
        /// Waits on the creation semaphore so that a second concurrent caller, once it enters, sees
        /// the item the first caller assigned and skips creation.
        /// </summary>
        private async Task CreateNewEditableOrderItemIfNeededAsync()
        {
            await _semaphoreCreateEditableOrderItem.WaitAsync();

            try
            {
                if (EditableOrderItem == null)
                {
                    // With no item yet, the type and package come from their defaults. The type,
                    // for example, is the first available item type from GetItemTypeAsync.
                    var type = await GetItemTypeAsync();
                    var productPackage = await GetProductPackageAsync();

                    // The new row starts with quantity 0; any requested quantity is written
                    // afterwards by the caller, such as SetOrderItemQuantityAsync.
                    var editableOrderItems = await _editableOrderDraft.CreateNewEditableOrderItemsAsync(
                        new List<EditableOrderItemCreatingData>
                        {
                            new EditableOrderItemCreatingData(BlProduct,
                                type.BlCodelistItem,
                                productPackage.BlProductPackage,
                                0)
                        });
                    EditableOrderItem = editableOrderItems.First();

                    // Unhooking before hooking keeps the item's handlers from being attached
                    // twice.
                    UnHookEditableOrderItemEvents();
                    HookEditableOrderItemEvents();
                    // The identifier and product info are updated only after the item exists, so
                    // these updates run against the new row.
                    await UpdateIdentifierAsync();
                    await UpdateAdditionalProductInfo(EditableOrderItem);
                }
            }
            finally
            {
                _semaphoreCreateEditableOrderItem.Release();
            }
        }

        /// <summary>
        /// Returns null when the item offers no applicable discount with the given internal id. The
        /// callers then cast this value, so null passes through as null.
        /// </summary>
        private async Task<BusinessLayer.Documents.Orders.ApplicableManualDiscount> GetFirstBlApplicableManualDiscountAsync(int discountInternalId)
        {
            BusinessLayer.Documents.Orders.ApplicableManualDiscount result = null;

            ApplicableManualDiscount applicableManualDiscount = (await EditableOrderItem.GetApplicableManualDiscountsAsync()).FirstOrDefault(x => x.ManualDiscountInternalId == discountInternalId);

            if(applicableManualDiscount != null)
            {
                result = applicableManualDiscount.BlApplicableManualDiscountBl;
            }

            return result;
        }

        /// <summary>
        /// CreateNewEditableOrderItemIfNeededAsync takes the other semaphore, so holding this one
        /// while creating the item does not block itself.
        /// </summary>
        private async Task SetOrderItemQuantityAsync(decimal? quantity, QuantityFilledVia quantityFilledVia)
        {
            await _setQuantitySemaphoreSlim.WaitAsync();

            try
            {
                await CreateNewEditableOrderItemIfNeededAsync();
                EditableStandardOrderItem editableStandardOrderItem = (EditableStandardOrderItem)EditableOrderItem;
                // The handler is detached during the write so that this item's own quantity change
                // does not come back through HandleOnQuantityUpdated.
                editableStandardOrderItem.QuantityChanged -= HandleOnQuantityUpdated;

                // The source of the quantity is recorded before the write, so any logic triggered
                // by the write or by RaiseOrderedChangedIfNeededAsync sees the new value.
                QuantityFilledVia = quantityFilledVia;

                // A null quantity is stored as 0.
                await editableStandardOrderItem.SetQuantityAsync(quantity.GetValueOrDefault());
                await RaiseOrderedChangedIfNeededAsync();

                // The handler is reattached only after the ordered-changed check, so changes made
                // elsewhere are handled again from this point on.
                editableStandardOrderItem.QuantityChanged += HandleOnQuantityUpdated;

                await UpdateAdditionalProductInfo();
            }
            finally
            {
                _setQuantitySemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Picks the draft's special-price definition for this product and the current type with
        /// the lowest Priority that is not a surcharge and either has no minimum, or a minimum of
        /// at most 0, or has restricted values. For example, given priorities 1 (surcharge), 2
        /// (minimum 5) and 3 (minimum null), it picks 3.
        /// </summary>
        private async Task<ApplicableManualDiscount> GetSpecialPriceDiscountWithoutEditableOrderItemAsync()
        {
            ApplicableManualDiscount applicableManualDiscount = null;
            CodelistItem type = await GetItemTypeAsync();
            var discountDefinition = (await _editableOrderDraft.GetManualDiscountForProductAndRowTypeAsync(BlProduct, type.BlCodelistItem))
                .OrderBy(x => x.Priority)
                .FirstOrDefault(x => (!x.IsSurcharge && x.Type == BusinessLayer.Documents.Orders.DiscountType.SpecialPrice && ((x is ManualSpecialPriceDiscountDefinition specialPriceDefinition && (specialPriceDefinition.MinMaxRange.Minimum == null || specialPriceDefinition.MinMaxRange.Minimum <= 0)) || x is ManualSpecialPriceDiscountDefinitionWithRestrictedValue)));

            if (discountDefinition != null)
            {
                // HasSetOfAllowedValues decides which wrapper is built. Each wrapper's callback
                // creates the editable item on demand and then fetches the business-layer discount
                // with the same internal id.
                if (discountDefinition.HasSetOfAllowedValues)
                {
                    applicableManualDiscount = new ApplicableManualSpecialPriceWithRestrictedValue((ManualSpecialPriceDiscountDefinitionWithRestrictedValue)discountDefinition,
                        (async discountInternalId =>
                        {
                            await CreateNewEditableOrderItemIfNeededAsync();
                            return (BusinessLayer.Documents.Orders.ApplicableManualSpecialPriceWithRestrictedValue)await GetFirstBlApplicableManualDiscountAsync(discountInternalId);
                        }));
                }
                else
                {
                    applicableManualDiscount = new ApplicableManualSpecialPrice((ManualSpecialPriceDiscountDefinition)discountDefinition,
                        (async discountInternalId =>
                        {
                            await CreateNewEditableOrderItemIfNeededAsync();
                            return (BusinessLayer.Documents.Orders.ApplicableManualSpecialPrice)await GetFirstBlApplicableManualDiscountAsync(discountInternalId);
                        }));
                }
            }

            return applicableManualDiscount;
        }

        /// <summary>
        /// Mirrors the special-price selection for percentage discounts: it uses the lowest
        /// Priority, excludes surcharges, and accepts a minimum that is null or at most 0, or a
        /// restricted-value definition. When no definition matches, it returns null.
        /// </summary>
        private async Task<ApplicableManualDiscount> GetPercentageDiscountWithoutEditableOrderItemAsync()
        {
            ApplicableManualDiscount applicableManualDiscount = null;
            CodelistItem type = await GetItemTypeAsync();
            var discountDefinition = (await _editableOrderDraft.GetManualDiscountForProductAndRowTypeAsync(BlProduct, type.BlCodelistItem))
                .OrderBy(x => x.Priority)
                .FirstOrDefault(x => (!x.IsSurcharge && x.Type == BusinessLayer.Documents.Orders.DiscountType.PercentageDiscount && ((x is ManualPercentageDiscountDefinition percentageDefinition && (percentageDefinition.MinMaxRange.Minimum == null || percentageDefinition.MinMaxRange.Minimum <= 0)) || x is ManualPercentageDiscountDefinitionWithRestrictedValue)));

            if (discountDefinition != null)
            {
                // Each wrapper's callback creates the editable item on demand and then fetches the
                // business-layer percentage discount with the requested internal id.
                if (discountDefinition.HasSetOfAllowedValues)
                {
                    applicableManualDiscount = new ApplicableManualPercentageDiscountWithRestrictedValue((ManualPercentageDiscountDefinitionWithRestrictedValue)discountDefinition,
                        (async discountInternalId =>
                        {
                            await CreateNewEditableOrderItemIfNeededAsync();
                            return (BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscountWithRestrictedValue)await GetFirstBlApplicableManualDiscountAsync(discountInternalId);
                        }));
                }
                else
                {
                    applicableManualDiscount = new ApplicableManualPercentageDiscount((ManualPercentageDiscountDefinition)discountDefinition,
                        (async discountInternalId =>
                        {
                            await CreateNewEditableOrderItemIfNeededAsync();
                            return (BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscount)await GetFirstBlApplicableManualDiscountAsync(discountInternalId);
                        }));
                }
            }

            return applicableManualDiscount;
        }
    }
}
