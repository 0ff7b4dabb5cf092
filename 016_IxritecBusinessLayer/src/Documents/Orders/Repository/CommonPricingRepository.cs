/*
 * Connects an order draft to a pricing engine and carries the engine's results back into the
 * order. The constructor builds pricing settings from configuration, takes the draft's engine or
 * creates one, and subscribes to its events. Callers schedule document, item or manual-discount
 * work; per-item and header results arrive as events and are buffered under
 * DocumentPricingDataLock. When the engine reports that recalculation has finished, the buffer is
 * swapped out and written to the temporary order repository and onto the draft, and change
 * notifications are raised, through the dispatcher when one exists. Manual-discount results are
 * routed to the waiting row items, the header or a product request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Pricing;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Notifications;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal class CommonPricingRepository
    {
        /// <summary>
        /// The locks nest in a fixed order. ReclaculeteAfterFinishLock is taken before
        /// UpdateDocumentPricingDataLock, and DocumentPricingDataLock is released before
        /// SetDocumentPricesLock is taken. SetDocumentPricesLock is taken before
        /// ManualDiscountOrderItemsLock. Keeping this order when adding code avoids deadlocks
        /// between engine callbacks and dispatcher work.
        /// </summary>
        private readonly object SetDocumentPricesLock = new object();
        private readonly object UpdateDocumentPricingDataLock = new object();
        /// <summary>
        /// Guards both item dictionaries and _orderPricingData, which engine events write and the
        /// flush and readers consume.
        /// </summary>
        private readonly object DocumentPricingDataLock = new object();
        /// <summary>
        /// Makes the initialization-finished and recalculation-finished handlers run one at a time.
        /// </summary>
        private readonly object ReclaculeteAfterFinishLock = new object();
        private readonly object IsPricingRunningLock = new object();
        private readonly object ManualDiscountOrderItemsLock = new object();

        private readonly OrderDraft _orderDraft;
        private readonly IPricing _pricing;

        /// <summary>
        /// Item results that arrived since the last flush, keyed by GetDocumentItemKey.
        /// UpdateDocumentPricingData empties this dictionary on each flush.
        /// </summary>
        private readonly Dictionary<string, OrderItemPricingData> _orderItemsPricingDataToUpdate;
        /// <summary>
        /// Latest result per item, kept across flushes. When an entry is added it is the same
        /// object as the pending entry, so later in-place updates of that pending entry show here
        /// too, unless this dictionary was cleared in between.
        /// </summary>
        private readonly Dictionary<string, OrderItemPricingData> _actualOrderItemPricingData;

        /// <summary>
        /// Header totals from the latest document event. Null means no header result since the last
        /// flush, and the flush then leaves the draft totals unchanged.
        /// </summary>
        private OrderPricingData _orderPricingData = null;

        private bool _isPricingRunning = false;
        private TaskCompletionSource<bool> _waitUntilAllUpdatessFinish;

        /// <summary>
        /// Items waiting for row-level manual discounts. An entry is removed once a Row result with
        /// its id arrives.
        /// </summary>
        private List<EditableOrderItem> _manualDiscountOrderItems;

        internal CommonPricingRepository(OrderDraft orderDraft)
        {
            _orderDraft = orderDraft;
            _orderItemsPricingDataToUpdate = new Dictionary<string, OrderItemPricingData>();
            _actualOrderItemPricingData = new Dictionary<string, OrderItemPricingData>();
            _manualDiscountOrderItems = new List<EditableOrderItem>();

            // Settings are built before the engine is chosen, but they only take effect when the
            // draft has no engine of its own.
            var pricingSettings = new PricingSettings();
            SetPricingSettings(pricingSettings);

            _pricing = _orderDraft.Pricing ?? new Pricing(pricingSettings);
            _pricing.DocumentItemRecalculated += NotifyDocumentItemChanged;
            _pricing.DocumentRecalculated += NotifyDocumentChanged;
            _pricing.ManualDiscountsLoaded += NotifyLoadManualDiscountsFinished;
            _pricing.InitilizationFinished += NotifyInitilizationFinished;
            _pricing.RecalculateFinished += NotifyReclaculeteFinished;
        }

        internal bool IsPricingRunning
        {
            get
            {
                // This lock only serializes callers of this getter; the engine answers the
                // question itself.
                lock (IsPricingRunningLock)
                {
                    return _pricing.CheckIfIsPricingRunning();
                }
            }
        }

        internal bool IsManualDiscountsRunning
        {
            get
            {
                // Unlike IsPricingRunning, this getter takes no lock.
                return _pricing.CheckIfIsManualDiscountsRunning();
            }
        }

        internal List<VatTotal> VatTotals { get; private set; }

        /// <summary>
        /// Runs the engine's blocking wait on a pool thread, so the caller can be bounded by a
        /// timeout; the default is 60000 ms, one minute. On timeout a general Exception is thrown
        /// while the background wait keeps running. An exception inside the wait surfaces from
        /// Task.Wait as an AggregateException.
        /// </summary>
        internal void WaitUntilAllOperationsFinish(int? timeoutOverride = null)
        {
            Task tsk = Task.Run(() => _pricing.WaitUntilAllOperationsFinish());
            tsk.Wait(timeoutOverride ?? 60000);

            if (!tsk.IsCompleted)
            {
                throw new Exception("Bl WaitUntilAllOperationsFinish is not completed.");
            }
        }

        internal void RecalculateOrder()
        {
            // Clearing the external-pricing flag first makes later item calls in
            // RecalculateOrderItems take the normal scheduling branch.
            _orderDraft.IsExternalyPriced = false;
            _pricing.ScheduleeDocumentRecalculation();
        }

        /// <summary>
        /// The item is remembered before scheduling, so the Row result can be handed to its
        /// ApplicableManualDiscounts. With a null item, the parameterless engine overload is called
        /// and nothing is remembered.
        /// </summary>
        internal void ScheduleManualDiscountsLoading(EditableOrderItem editableOrderItem)
        {
            if (editableOrderItem != null)
            {
                lock (ManualDiscountOrderItemsLock)
                {
                    _manualDiscountOrderItems.Add(editableOrderItem);
                }

                _pricing.ScheduleManualDiscountsLoading(editableOrderItem.OrderItemInternalId);
            }
            else
            {
                _pricing.ScheduleManualDiscountsLoading();
            }
        }

        /// <summary>
        /// Does nothing when either argument is null.
        /// </summary>
        internal void ScheduleManualDiscountsLoading(Product product, CodelistItem rowType)
        {
            if (product != null && rowType != null)
            {
                _pricing.ScheduleManualDiscountsLoading(product, rowType);
            }
        }

        /// <summary>
        /// For an externally priced draft, adding items that all have quantity 0 changes nothing.
        /// Any other call resets the draft to base prices and then reinitializes or recalculates
        /// the whole document. Only the zero-quantity items are then scheduled one by one. Example:
        /// an edit of items with quantities 0 and 3 clears the flag, recalculates the document, and
        /// schedules only the first item. With an empty collection, All is true, so a new-item call
        /// does nothing.
        /// </summary>
        internal void RecalculateOrderItems(IEnumerable<EditableOrderItem> editableOrderItems, bool newOrderItem)
        {
            if (_orderDraft.IsExternalyPriced)
            {
                if (!newOrderItem || !editableOrderItems.All(x => x.Quantity == 0))
                {
                    _orderDraft.IsExternalyPriced = false;
                    _orderDraft.OrderTemporaryRepository.Value.SetBasePriceOrder(_orderDraft);

                    if (_orderDraft.IsCreatedFromTemporary)
                    {
                        InitializePricing();
                    }
                    else
                    {
                        RecalculateOrder();
                    }

                    if (newOrderItem)
                    {
                        // The filter keeps only zero-quantity items. The whole-document call above
                        // covers the rest.
                        _pricing.ScheduleeDocumentItemInitAndRecalculation(editableOrderItems.Where(x => x.Quantity == 0).Select(x => x.OrderItemInternalId));
                    }
                    else
                    {
                        _pricing.ScheduleeDocumentItemRecalculation(editableOrderItems.Where(x => x.Quantity == 0).Select(x => x.OrderItemInternalId));
                    }
                }
            }
            else
            {
                if (newOrderItem)
                {
                    _pricing.ScheduleeDocumentItemInitAndRecalculation(editableOrderItems.Select(x => x.OrderItemInternalId));
                }
                else
                {
                    _pricing.ScheduleeDocumentItemRecalculation(editableOrderItems.Select(x => x.OrderItemInternalId));
                }
            }
        }

        /// <summary>
        /// The engine is initialized with document settings taken from the draft's current header.
        /// Completion comes back through NotifyInitilizationFinished.
        /// </summary>
        internal void InitializePricing()
        {
            var documentSettings = new DocumentSettings();
            SetDocumentSettings(_orderDraft, documentSettings);

            _pricing.Initialize(documentSettings);

            // The flag is cleared only after Initialize returns. If Initialize throws, the draft
            // stays marked as externally priced.
            _orderDraft.IsExternalyPriced = false;
        }

        /// <summary>
        /// Cancels with the engine's flag set to true, then blocks with no timeout, unlike
        /// WaitUntilAllOperationsFinish.
        /// </summary>
        internal void CancelDocumentItemOnlyAndWaitUntilAllOperationsRunning()
        {
            _pricing.CancelRunningOperations(true);
            _pricing.WaitUntilAllOperationsFinish();
        }

        internal OrderItemPricingData GetActualOrderItemPricingData(int orderItemInternalId, int? comboMemberInternalId = null)
        {
            OrderItemPricingData orderItemPricingData = null;
            // Example keys: row 12 with combo member 3 gives "12_3", and row 12 alone gives "12".
            var key = GetDocumentItemKey(orderItemInternalId, comboMemberInternalId);
            // Returns null when the row has not been recalculated yet or after
            // ActualOrderItemPricingDataClear; this dictionary is read under the same lock the event
            // handlers hold when writing it.
            lock (DocumentPricingDataLock)
            {
                if (_actualOrderItemPricingData.ContainsKey(key))
                {
                    orderItemPricingData = _actualOrderItemPricingData[key];
                }
            }

            return orderItemPricingData;
        }
        /// <summary>
        /// After clearing, GetActualOrderItemPricingData returns null for each item until the
        /// engine sends a new result for it.
        /// </summary>
        internal void ActualOrderItemPricingDataClear()
        {
            lock (DocumentPricingDataLock)
            {
                _actualOrderItemPricingData.Clear();
            }
        }

        /// <summary>
        /// Copies configuration into the engine settings. The rounding enums map to decimal places
        /// 0 to 4. A value not listed in a switch leaves the settings default untouched.
        /// </summary>
        private void SetPricingSettings(PricingSettings pricingSettings)
        {
            pricingSettings.CentsRounding = Configuration.CentRounding;
            pricingSettings.CentsRoundingForDirectSale = Configuration.CentRoundingForPP;
            pricingSettings.DiscountCalculationMode = Configuration.CalculateAndRoundDiscounts;
            pricingSettings.PricesIncludeVat = Configuration.ProductPricesIncludeVAT;
            pricingSettings.VatCalculationMode = Configuration.RoundVATAs;
            pricingSettings.VatRounding = Configuration.RoundVATTo;

            switch (Configuration.RoundRowDiscounts)
            {
                case RoundRowDiscounts.No:
                    pricingSettings.DiscountsRounding = 0;
                    break;
                case RoundRowDiscounts.One:
                    pricingSettings.DiscountsRounding = 1;
                    break;
                case RoundRowDiscounts.Two:
                    pricingSettings.DiscountsRounding = 2;
                    break;
                case RoundRowDiscounts.Three:
                    pricingSettings.DiscountsRounding = 3;
                    break;
                case RoundRowDiscounts.Four:
                    pricingSettings.DiscountsRounding = 4;
                    break;
            }

            switch (Configuration.RoundEndPrices)
            {
                case RoundEndPricesTo.No:
                    pricingSettings.EndPricesRounding = 0;
                    break;
                case RoundEndPricesTo.One:
                    pricingSettings.EndPricesRounding = 1;
                    break;
                case RoundEndPricesTo.Two:
                    pricingSettings.EndPricesRounding = 2;
                    break;
                case RoundEndPricesTo.Three:
                    pricingSettings.EndPricesRounding = 3;
                    break;
                case RoundEndPricesTo.Four:
                    pricingSettings.EndPricesRounding = 4;
                    break;
            }
        }

        /// <summary>
        /// Copies header identifiers into the settings. A null reference leaves the matching field
        /// at its default. Payer and ship-to are copied only when their Type is Customer, which is
        /// what makes the cast valid.
        /// </summary>
        internal static void SetDocumentSettings(OrderDraft orderDraft, DocumentSettings documentSettings)
        {
            documentSettings.TemporaryDocumentId = orderDraft.TemporaryOrderInternalId;

            if (orderDraft.Customer != null)
            {
                documentSettings.CustomerInternalId = orderDraft.Customer.CustomerInternalId;
            }

            documentSettings.DeliveryDate = orderDraft.PricingDate;

            if (orderDraft.Type != null)
            {
                documentSettings.OrderTypeId = orderDraft.Type.CodelistItemInternalId;
            }

            if (orderDraft.Payer != null && orderDraft.Payer.Type == CustomerInfoType.Customer)
            {
                var payer = (Customer)orderDraft.Payer;
                documentSettings.PayerInternalId = payer.CustomerInternalId;
            }

            if (orderDraft.SalesTeam != null)
            {
                documentSettings.SalesTeamInternalId = orderDraft.SalesTeam.SalesTeamInternalId;
            }

            if (orderDraft.ShipTo != null && orderDraft.ShipTo.Type == CustomerInfoType.Customer)
            {
                var shipTo = (Customer)orderDraft.ShipTo;
                documentSettings.ShipToInternalId = shipTo.CustomerInternalId;
            }

            if (orderDraft.Wholesaler != null)
            {
                documentSettings.WholesalerInternalId = orderDraft.Wholesaler.CustomerInternalId;
            }

            if (orderDraft.PaymentTerm != null)
            {
                documentSettings.PaymentTermInternalId = orderDraft.PaymentTerm.PaymentTermInternalId;
            }

            documentSettings.IsDocumentItemDeliveryDateAllowed = orderDraft.IsItemDeliveryDatePricingAllowed;
            documentSettings.IsOnlyRowManualDiscountsFirstWithLowestStepNumber =
                    orderDraft.OrderConfigurationRepository.Value.GetOnlyRowManualDiscountsFirstWithLowestStepNumber();
        }

        /// <summary>
        /// Same mapping as the OrderDraft overload, for a finalized order. Changes to one should be
        /// mirrored in the other.
        /// </summary>
        internal static void SetDocumentSettings(FinalOrder orderDraft, DocumentSettings documentSettings)
        {
            documentSettings.TemporaryDocumentId = orderDraft.TemporaryOrderInternalId;

            if (orderDraft.Customer != null)
            {
                documentSettings.CustomerInternalId = orderDraft.Customer.CustomerInternalId;
            }

            documentSettings.DeliveryDate = orderDraft.PricingDate;

            if (orderDraft.Type != null)
            {
                documentSettings.OrderTypeId = orderDraft.Type.CodelistItemInternalId;
            }

            if (orderDraft.Payer != null && orderDraft.Payer.Type == CustomerInfoType.Customer)
            {
                var payer = (Customer)orderDraft.Payer;
                documentSettings.PayerInternalId = payer.CustomerInternalId;
            }

            if (orderDraft.SalesTeam != null)
            {
                documentSettings.SalesTeamInternalId = orderDraft.SalesTeam.SalesTeamInternalId;
            }

            if (orderDraft.ShipTo != null && orderDraft.ShipTo.Type == CustomerInfoType.Customer)
            {
                var shipTo = (Customer)orderDraft.ShipTo;
                documentSettings.ShipToInternalId = shipTo.CustomerInternalId;
            }

            if (orderDraft.Wholesaler != null)
            {
                documentSettings.WholesalerInternalId = orderDraft.Wholesaler.CustomerInternalId;
            }

            if (orderDraft.PaymentTerm != null)
            {
                documentSettings.PaymentTermInternalId = orderDraft.PaymentTerm.PaymentTermInternalId;
            }

            documentSettings.IsDocumentItemDeliveryDateAllowed = orderDraft.IsItemDeliveryDatePricingAllowed;
            documentSettings.IsOnlyRowManualDiscountsFirstWithLowestStepNumber =
                    orderDraft.OrderConfigurationRepository.Value.GetOnlyRowManualDiscountsFirstWithLowestStepNumber();
        }

        /// <summary>
        /// The engine waits on eventArgs.TaskCompletion. Any exception from saving or from the
        /// validation reset is passed to that task instead of escaping the handler.
        /// PricingInitFinished is called whether the save succeeded or failed.
        /// </summary>
        private void NotifyInitilizationFinished(object sender, NotifyDocumentInitilizationFinishedEventArgs eventArgs)
        {
            lock (ReclaculeteAfterFinishLock)
            {
                try
                {
                    if (BusinessLayerStateInternal.Instance.Dispatcher == null)
                    {
                        // Without a dispatcher, the save runs on the engine's event thread.
                        SaveDiscountToDatabase(eventArgs);
                    }
                    else
                    {
                        BusinessLayerStateInternal.Instance.Dispatcher.Dispatch(() => SaveDiscountToDatabase(eventArgs));
                    }

                    _orderDraft.ValidationManager.ResetOrderValidation();

                    eventArgs.TaskCompletion.SetResult(true);
                }
                catch (Exception e)
                {
                    eventArgs.TaskCompletion.SetException(e);
                }

                _orderDraft.PricingInitFinished();
            }
        }

        /// <summary>
        /// Taking the same lock as initialization keeps a flush from overlapping the initialization
        /// handler.
        /// </summary>
        private void NotifyReclaculeteFinished(object sender, TaskCompletionSource<object> taskCompletionSource)
        {
            lock (ReclaculeteAfterFinishLock)
            {
                UpdateDocumentPricingData(taskCompletionSource);
            }
        }

        /// <summary>
        /// Flushes buffered results. It takes a snapshot and clears the buffer under
        /// DocumentPricingDataLock, so item events arriving during the write start a new batch
        /// instead of being lost or written twice. It then writes to the repository and the draft,
        /// completes the engine's task, and raises change notifications.
        /// </summary>
        private void UpdateDocumentPricingData(TaskCompletionSource<object> taskCompletionSource)
        {
            lock (UpdateDocumentPricingDataLock)
            {
                var orderItemsInternalIds = new List<int>();

                try
                {
                    IEnumerable<OrderItemPricingData> itemsData;
                    OrderPricingData headerData;

                    lock (DocumentPricingDataLock)
                    {
                        // ToList copies the values, so the Clear below does not empty the
                        // snapshot.
                        itemsData = _orderItemsPricingDataToUpdate.Values.ToList();
                        headerData = _orderPricingData;

                        _orderItemsPricingDataToUpdate.Clear();
                        _orderPricingData = null;
                    }

                    if (BusinessLayerStateInternal.Instance.Dispatcher == null)
                    {
                        lock (SetDocumentPricesLock)
                        {
                            _orderDraft.OrderTemporaryRepository.Value.UpdateOrderPricingData(headerData, itemsData);
                            // Only top-level row ids are collected here; they drive the per-item
                            // change notifications below.
                            orderItemsInternalIds = UpdateOrderItemsAfterPricesChanged(itemsData);
                            UpdateOrderAfterPriceschanged(headerData);
                        }
                    }
                    else
                    {
                        BusinessLayerStateInternal.Instance.Dispatcher.Dispatch(() =>
                        {
                            lock (SetDocumentPricesLock)
                            {
                                _orderDraft.OrderTemporaryRepository.Value.UpdateOrderPricingData(headerData, itemsData);
                                orderItemsInternalIds = UpdateOrderItemsAfterPricesChanged(itemsData);
                                UpdateOrderAfterPriceschanged(headerData);
                            }
                        });
                    }

                    // Completing the task releases the engine. A failure in the write goes to
                    // SetException instead.
                    taskCompletionSource.SetResult(true);
                }
                catch (Exception e)
                {
                    taskCompletionSource.SetException(e);
                }

                // Notifications are raised after the task is completed, even when the write
                // failed, using whatever ids were collected. Items come first, then the order.
                if (BusinessLayerStateInternal.Instance.Dispatcher == null)
                {
                    foreach (var orderItemInternalId in orderItemsInternalIds)
                    {
                        _orderDraft.ChangePricesOrderItem(orderItemInternalId);
                    }

                    _orderDraft.ChangePricesOrder();
                }
                else
                {
                    BusinessLayerStateInternal.Instance.Dispatcher.Dispatch(() =>
                    {
                        foreach (var orderItemInternalId in orderItemsInternalIds)
                        {
                            _orderDraft.ChangePricesOrderItem(orderItemInternalId);
                        }

                        _orderDraft.ChangePricesOrder();
                    });
                }
            }
        }

        /// <summary>
        /// Combo members are skipped: only top-level rows get their validation reset and a
        /// notification. Example: data keyed "5" and "5_2" yields just [5].
        /// </summary>
        private List<int> UpdateOrderItemsAfterPricesChanged(IEnumerable<OrderItemPricingData> itemsData)
        {
            var orderItemsInternalIds = new List<int>();
            foreach (var itemData in itemsData)
            {
                if (!itemData.OrderRowComboMemberInternalId.HasValue)
                {
                    _orderDraft.ValidationManager.ResetOrderItemValidation(itemData.OrderRowInternalId);
                    orderItemsInternalIds.Add(itemData.OrderRowInternalId);
                }
            }

            return orderItemsInternalIds;
        }

        /// <summary>
        /// A null header means only items changed in this batch, so the totals and VatTotals keep
        /// their previous values.
        /// </summary>
        private void UpdateOrderAfterPriceschanged(OrderPricingData headerData)
        {
            if (headerData != null)
            {
                _orderDraft.ValidationManager.ResetOrderValidation();

                _orderDraft.TotalValueWithoutVAT = headerData.TotalValueWithoutVat;
                _orderDraft.TotalValueWithoutDiscountsAndVAT = headerData.TotalValueWithoutDiscountsAndVat;
                _orderDraft.TotalValue = headerData.TotalValue;
                _orderDraft.RoundTotalValue = headerData.RoundTotalValue;
                VatTotals = headerData.VatTotals;
            }
        }

        /// <summary>
        /// The first result for an item since the last flush creates an entry. Later results
        /// overwrite that entry in place. An event with null AvailableManualDiscounts keeps the
        /// list already queued, so a recalculation without discount data does not erase it.
        /// </summary>
        private void NotifyDocumentItemChanged(object sender, NotifyDocumentItemRecalculatedEventArgs e)
        {
            lock (DocumentPricingDataLock)
            {
                string documentItemKey = GetDocumentItemKey(e.DocumentItemId, e.DocumentItemComboMemberId);
                if (!_orderItemsPricingDataToUpdate.ContainsKey(documentItemKey))
                {
                    AddOrderItemToUpdateQueue(e);
                }
                else
                {
                    var availableManualDiscounts = e.AvailableManualDiscounts != null
                        ? e.AvailableManualDiscounts
                        : _orderItemsPricingDataToUpdate[documentItemKey].AvailableManualDiscounts;

                    UpdateOrderItemInUpdateQueue(e, availableManualDiscounts);
                }
            }
        }

        /// <summary>
        /// Only the discount ids are passed on, with null as the second repository argument. The
        /// write runs under the same lock as price updates.
        /// </summary>
        private void SaveDiscountToDatabase(NotifyDocumentInitilizationFinishedEventArgs eventArgs)
        {
            lock (SetDocumentPricesLock)
            {
                var availableManualDiscountIds =
                    eventArgs.AvailableManualDiscounts.Select(x => x.DiscountInternalId).ToList();

                _orderDraft.OrderTemporaryRepository.Value.InitManualDiscounts(_orderDraft.TemporaryOrderInternalId,
                    null, availableManualDiscountIds);
            }
        }

        /// <summary>
        /// The caller holds DocumentPricingDataLock. The same object goes into both dictionaries,
        /// and subtotals 1 to 5 are read by key, each null when missing.
        /// </summary>
        private void AddOrderItemToUpdateQueue(NotifyDocumentItemRecalculatedEventArgs eventArgs)
        {
            var orderItemPricingData = new OrderItemPricingData
            {
                DisDesc = AppliedDiscountFactory.Serialize(AppliedDiscountFactory.TranslateFromPricing(
                    eventArgs.AppliedDiscounts, _orderDraft,
                    eventArgs.DocumentItemId, eventArgs.ProductInternalId,
                    eventArgs.DocumentItemComboMemberId)),
                OrderInternalId = _orderDraft.TemporaryOrderInternalId,
                OrderRowInternalId = eventArgs.DocumentItemId,
                OrderRowComboMemberInternalId = eventArgs.DocumentItemComboMemberId,
                VatSum = eventArgs.VatValue,
                Vat2Sum = eventArgs.Vat2Value,
                Vat3Sum = eventArgs.Vat3Value,
                ValueWithoutVat = eventArgs.ValueWithoutVat,
                ValueWithoutDiscountsAndVat = eventArgs.ValueWithoutDiscountsAndVat,
                InitialValueWithoutVAT = eventArgs.InitialValueWithoutVAT,
                Subtotal1 = GetSubtotal(eventArgs.Subtotals, 1),
                Subtotal2 = GetSubtotal(eventArgs.Subtotals, 2),
                Subtotal3 = GetSubtotal(eventArgs.Subtotals, 3),
                Subtotal4 = GetSubtotal(eventArgs.Subtotals, 4),
                Subtotal5 = GetSubtotal(eventArgs.Subtotals, 5),
                AvailableManualDiscounts = eventArgs.AvailableManualDiscounts
            };

            string documentItemKey = GetDocumentItemKey(eventArgs.DocumentItemId, eventArgs.DocumentItemComboMemberId);
            // Dictionary.Add throws on a duplicate key; NotifyDocumentItemChanged checks
            // ContainsKey first.
            _orderItemsPricingDataToUpdate.Add(documentItemKey, orderItemPricingData);

            // This entry may still exist from an earlier flush and is replaced with the new
            // object.
            if (_actualOrderItemPricingData.ContainsKey(documentItemKey))
            {
                _actualOrderItemPricingData[documentItemKey] = orderItemPricingData;
            }
            else
            {
                _actualOrderItemPricingData.Add(documentItemKey, orderItemPricingData);
            }
        }

        /// <summary>
        /// Mutates the queued object instead of replacing it, so an actual-data entry that shares
        /// the object sees the change. The key must already be queued, which the caller ensures.
        /// </summary>
        private void UpdateOrderItemInUpdateQueue(NotifyDocumentItemRecalculatedEventArgs eventArgs, IEnumerable<Discount> availableManualDiscounts)
        {
            var documentItemKey = GetDocumentItemKey(eventArgs.DocumentItemId, eventArgs.DocumentItemComboMemberId);
            var orderItemPricingData = _orderItemsPricingDataToUpdate[documentItemKey];

            orderItemPricingData.DisDesc = AppliedDiscountFactory.Serialize(AppliedDiscountFactory.TranslateFromPricing(
                eventArgs.AppliedDiscounts, _orderDraft,
                eventArgs.DocumentItemId, eventArgs.ProductInternalId,
                eventArgs.DocumentItemComboMemberId));
            orderItemPricingData.OrderInternalId = _orderDraft.TemporaryOrderInternalId;
            orderItemPricingData.OrderRowInternalId = eventArgs.DocumentItemId;
            orderItemPricingData.OrderRowComboMemberInternalId = eventArgs.DocumentItemComboMemberId;
            orderItemPricingData.VatSum = eventArgs.VatValue;
            orderItemPricingData.Vat2Sum = eventArgs.Vat2Value;
            orderItemPricingData.Vat3Sum = eventArgs.Vat3Value;
            orderItemPricingData.ValueWithoutVat = eventArgs.ValueWithoutVat;
            orderItemPricingData.ValueWithoutDiscountsAndVat = eventArgs.ValueWithoutDiscountsAndVat;
            orderItemPricingData.InitialValueWithoutVAT = eventArgs.InitialValueWithoutVAT;
            orderItemPricingData.Subtotal1 = GetSubtotal(eventArgs.Subtotals, 1);
            orderItemPricingData.Subtotal2 = GetSubtotal(eventArgs.Subtotals, 2);
            orderItemPricingData.Subtotal3 = GetSubtotal(eventArgs.Subtotals, 3);
            orderItemPricingData.Subtotal4 = GetSubtotal(eventArgs.Subtotals, 4);
            orderItemPricingData.Subtotal5 = GetSubtotal(eventArgs.Subtotals, 5);
            orderItemPricingData.AvailableManualDiscounts = availableManualDiscounts;
        }

        /// <summary>
        /// Each header event replaces the previous pending one, so only the latest totals since the
        /// last flush reach the draft. The engine's CentRoundingValue is stored as RoundTotalValue.
        /// </summary>
        private void NotifyDocumentChanged(object sender, NotifyDocumentRecalculatedEventArgs eventArgs)
        {
            lock (DocumentPricingDataLock)
            {
                _orderPricingData = new OrderPricingData
                {
                    OrderInternalId = eventArgs.DocumentId,
                    TotalValueWithoutVat = eventArgs.TotalValueWithoutVat,
                    TotalValue = eventArgs.TotalValue,
                    TotalValueWithoutDiscountsAndVat = eventArgs.TotalValueWithoutDiscountsAndVat,
                    RoundTotalValue = eventArgs.CentRoundingValue,
                    VatTotals = eventArgs.VatTotals
                };
            }
        }

        /// <summary>
        /// Results are passed on through the dispatcher when one exists, so the discount
        /// collections are updated on that context.
        /// </summary>
        private void NotifyLoadManualDiscountsFinished(object sender, NotifyLoadManualDiscountsFinishedEventArgs e)
        {
            if (BusinessLayerStateInternal.Instance.Dispatcher == null)
            {
                SetLoadManualDiscountsFinished(e);
            }
            else
            {
                BusinessLayerStateInternal.Instance.Dispatcher.Dispatch(() => SetLoadManualDiscountsFinished(e));
            }
        }

        /// <summary>
        /// For Row results, every waiting item with that id gets the discounts and is then removed.
        /// Duplicates are served by one result, and a second result for the same id finds no one
        /// waiting. Header results go to the draft, and Product results go to the request matching
        /// e.Identifier. Other types are ignored.
        /// </summary>
        private void SetLoadManualDiscountsFinished(NotifyLoadManualDiscountsFinishedEventArgs e)
        {
            lock (SetDocumentPricesLock)
            {
                if (e.Type == ManualDiscountForObjectType.Row)
                {
                    lock (ManualDiscountOrderItemsLock)
                    {
                        // ToList takes a snapshot, so the handlers run over a fixed set before
                        // RemoveAll changes the list.
                        foreach (var item in _manualDiscountOrderItems.Where(x => x.OrderItemInternalId == e.DocumentItemId).ToList())
                        {
                            item.ApplicableManualDiscounts.HandleLoadItemsFinished(e.Discounts);
                        }

                        _manualDiscountOrderItems.RemoveAll(x => x.OrderItemInternalId == e.DocumentItemId);
                    }
                }
                else if (e.Type == ManualDiscountForObjectType.Header)
                {
                    _orderDraft.ApplicableManualDiscounts.HandleLoadItemsFinished(e.Discounts);
                }
                else if (e.Type == ManualDiscountForObjectType.Product)
                {
                    _orderDraft.ManualDiscountRequestFinished(e.Identifier, e.Discounts);
                }
            }
        }

        /// <summary>
        /// Returns null, not zero, when the dictionary is null or lacks the key. Example: {1: 10.5,
        /// 3: 2} gives 10.5 for key 1 and null for key 2.
        /// </summary>
        private decimal? GetSubtotal(Dictionary<int, decimal> subtotals, int key)
        {
            decimal? subtotal = null;
            if (subtotals != null &&
                subtotals.ContainsKey(key))
            {
                subtotal = subtotals[key];
            }

            return subtotal;
        }

        /// <summary>
        /// Combo members get a separate key from their row, so results for "7" and "7_1" never
        /// overwrite each other.
        /// </summary>
        private string GetDocumentItemKey(int orderItemId, int? comboMemberId)
        {
            return comboMemberId.HasValue ? $"{orderItemId}_{comboMemberId.Value}" : orderItemId.ToString();
        }
    }
}
