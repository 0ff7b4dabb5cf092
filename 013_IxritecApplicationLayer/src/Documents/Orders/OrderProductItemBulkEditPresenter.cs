/*
 * Applies one set of quick-entry field values to many products of an order draft at once, either
 * overwriting existing order items or creating new ones. GetFieldsAsync must run first, because
 * ReadFieldValues reads the lazily built field dictionary to get quantity, reserved values and
 * delivery date. Each bulk action caps its identifiers at 500. It then either updates existing
 * items or collects creating data for new ones, inserts the new items through
 * InsertNewOrderItemsAsync, and returns a copy of the list presenter that includes the created
 * item identifiers. Business-layer work runs inside CustomTaskScheduler.Schedule delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Holds the list presenter, order draft and loaded products passed in by the internal
    /// constructor, plus two lazily filled caches: the edit fields and the business order item
    /// collection.
    /// </summary>
    public class OrderProductItemBulkEditPresenter
    {
        internal OrderProductItemBulkEditPresenter(QuickOrderProductListPresenter quickOrderProductListPresenter,
            EditableOrderDraft editableOrderDraft,
            List<String> availableProducts,
            OrderProductCollection loadedProductCollection,
            IOrderItemFieldLabelFormatter formatter)
        {
            _quickOrderProductListPresenter = quickOrderProductListPresenter;
            _editableOrderDraft = editableOrderDraft;
            _availableProducts = availableProducts;
            _loadedProductCollection = loadedProductCollection;
            _formatter = formatter;
        }

        /// <summary>
        /// Builds the field dictionary only on the first call, so later calls return the same field
        /// instances and any values typed into them.
        /// </summary>
        public async Task<Dictionary<OrderItemFieldTypeWithLabel, FieldBase>> GetFieldsAsync()
        {
            if (_fields == null)
            {
                // Assigned before the await, so a second call made while the first is still
                // loading sees a non-null, possibly incomplete dictionary.
                _fields = new Dictionary<OrderItemFieldTypeWithLabel, FieldBase>();
                var fieldsetItems = await _editableOrderDraft.Configuration.GetAvailableQuickEntryOrderItemFieldTypes(_formatter);
                foreach (var fieldItem in fieldsetItems)
                {
                    // Only the four field types handled here get an editor; any other type the
                    // configuration offers is left out of the dictionary, so ReadFieldValues never
                    // sees it.
                    switch (fieldItem.Type)
                    {
                        case OrderItemFieldType.Quantity:
                            _fields.Add(fieldItem, new IntegerEditableField(null, IntegerFieldName.Quantity, null, null, null, 9999999, 0, true));
                            break;
                        case OrderItemFieldType.DeliveryDate:
                            _fields.Add(fieldItem, new DateEditableField(null, DateFieldName.DeliveryDate, null, null, null, true));
                            break;
                        case OrderItemFieldType.ReservedDecimal:
                            _fields.Add(fieldItem, new DecimalEditableField(null, DecimalFieldName.Reserved, null, null, null, 10, 4, true, null));
                            break;
                        case OrderItemFieldType.ReservedInteger:
                            _fields.Add(fieldItem, new IntegerEditableField(null, IntegerFieldName.Reserved, null, null, null, int.MaxValue, int.MinValue, true));
                            break;
                    }
                }
            }
            return _fields;
        }

        public async Task<QuickOrderProductListPresenter> UpdateAsync(List<OrderProductItemBase> orderProductItems)
        {
            // Fields absent from the dictionary or left empty come back as null; a null quantity
            // counts as neither zero nor positive in the comparisons further down.
            ReadFieldValues(out decimal? quantity, out decimal? decimalReserved, out int? integerReserved, out DateTime? deliveryDate);

            var forCreateItems = new List<EditableOrderItemCreatingData>();
            List<BusinessLayer.Documents.Orders.EditableOrderItem> updateItems = new List<BusinessLayer.Documents.Orders.EditableOrderItem>();
            List<Boolean> manuallyCreatedEnteredItemFlags = new List<Boolean>();

            // The flags list gets one entry for every creating-data entry added, so
            // InsertNewOrderItemsAsync can read flag i for created item i.
            var filteredItems = orderProductItems.Take(500)
                .Select(x => x.UniqueIdentifier)
                .ToList();

            foreach (var uniqueIdentifier in filteredItems)
            {
                // A non-null internal id means the product already has an order item, so it is
                // updated in place instead of being created.
                int? orderItemId = this._quickOrderProductListPresenter.GetItemInternalIdFromUniqueIdentifier(uniqueIdentifier);
                if (orderItemId != null)
                    updateItems.Add(await this.UpdateOrderItemAsync(uniqueIdentifier, orderItemId!.Value, quantity, deliveryDate));
                else
                {
                    await this.CreateEditableOrderItemCreatingDataAsync(forCreateItems, uniqueIdentifier, quantity, decimalReserved, integerReserved, deliveryDate);
                    manuallyCreatedEnteredItemFlags.Add(true);
                }
            }

            // New items are inserted before the bulk row update, and only the items collected in
            // updateItems are passed to BulkUpdateRows.
            List<string> createdOrderProductItemIds = await InsertNewOrderItemsAsync(manuallyCreatedEnteredItemFlags, forCreateItems, quantity);

            await CustomTaskScheduler.Schedule(delegate
            {
                // All four values are passed through, including null ones, so the handling of a
                // field left empty is up to BulkUpdateRows.
                this._editableOrderDraft.BlOrderDraft.OrderItems.BulkUpdateRows(updateItems, quantity, decimalReserved, integerReserved, deliveryDate);
            });
            return this._quickOrderProductListPresenter.Copy(createdOrderProductItemIds);
        }

        /// <summary>
        /// Works like UpdateAsync, but on every available product except the excluded ones instead
        /// of on a selected list.
        /// </summary>
        public async Task<QuickOrderProductListPresenter> UpdateAllAsync(List<OrderProductItemBase> exceptedOrderProductItems)
        {

            ReadFieldValues(out decimal? quantity, out decimal? decimalReserved, out int? integerReserved, out DateTime? deliveryDate);

            List<BusinessLayer.Documents.Orders.EditableOrderItem> updateItems = new List<BusinessLayer.Documents.Orders.EditableOrderItem>();
            List<EditableOrderItemCreatingData> forCreateItems = new List<EditableOrderItemCreatingData>();
            // Except also removes duplicate identifiers, and the 500 cap is applied after the
            // exclusion. For example, with 700 available and 300 excluded, all remaining 400 are
            // processed.
            var filteredItems = this._availableProducts.Except(exceptedOrderProductItems.Select(x => x.UniqueIdentifier)).Take(500).ToList();
            List<Boolean> manuallyCreatedEnteredItemFlags = new List<Boolean>();

            foreach (var uniqueIdentifier in filteredItems)
            {
                int? orderItemId = this._quickOrderProductListPresenter.GetItemInternalIdFromUniqueIdentifier(uniqueIdentifier);
                if (orderItemId != null)
                    updateItems.Add(await this.UpdateOrderItemAsync(uniqueIdentifier, orderItemId!.Value, quantity, deliveryDate));
                else
                {
                    await this.CreateEditableOrderItemCreatingDataAsync(forCreateItems, uniqueIdentifier, quantity, decimalReserved, integerReserved, deliveryDate);
                    manuallyCreatedEnteredItemFlags.Add(true);
                }
            }

            List<string> createdOrderProductItemIds = await InsertNewOrderItemsAsync(manuallyCreatedEnteredItemFlags, forCreateItems, quantity); ;

            await CustomTaskScheduler.Schedule(delegate
            {
                this._editableOrderDraft.BlOrderDraft.OrderItems.BulkUpdateRows(updateItems, quantity, decimalReserved, integerReserved, deliveryDate);
            });
            return this._quickOrderProductListPresenter.Copy(createdOrderProductItemIds);
        }

        /// <summary>
        /// Adds a new order item for each selected product carrying the entered values, and never
        /// changes existing items.
        /// </summary>
        public async Task<QuickOrderProductListPresenter> CopyAsync(List<OrderProductItemBase> orderProductItems)
        {
            ReadFieldValues(out decimal? quantity, out decimal? decimalReserved, out int? integerReserved, out DateTime? deliveryDate);


            List<EditableOrderItemCreatingData> forCreateItems = new List<EditableOrderItemCreatingData>();
            var filteredItems = orderProductItems.Take(500).Select(x => x.UniqueIdentifier).ToList();
            List<Boolean> manuallyCreatedEnteredItemFlags = new List<Boolean>();

            foreach (var uniqueIdentifier in filteredItems)
            {
                var orderItemId = this._quickOrderProductListPresenter.GetItemInternalIdFromUniqueIdentifier(uniqueIdentifier);
                // A product with no order item gets two creating entries: a zero-quantity one
                // flagged false, then the entered one flagged true. A product that has one gets
                // only the second entry, which takes its type and unit from the existing item.
                if (orderItemId == null)
                {
                    // create the product with zero quantity in 'Order.EditableOrderDraftCache'
                    await this.CreateEditableOrderItemCreatingDataAsync(forCreateItems, uniqueIdentifier, 0, null, null, null, null);
                    manuallyCreatedEnteredItemFlags.Add(false);
                }
                await this.CreateEditableOrderItemCreatingDataAsync(forCreateItems, uniqueIdentifier, quantity, decimalReserved, integerReserved, deliveryDate, orderItemId);
                manuallyCreatedEnteredItemFlags.Add(true);
            }
            // isCopyAction makes InsertNewOrderItemsAsync pass a null quantity when reinitialising
            // cached products.
            List<string> createdOrderProductItemIds = await InsertNewOrderItemsAsync(manuallyCreatedEnteredItemFlags, forCreateItems, quantity, isCopyAction: true); ;
            return this._quickOrderProductListPresenter.Copy(createdOrderProductItemIds);
        }

        /// <summary>
        /// Same two-entry copy scheme as CopyAsync, applied to all available products minus the
        /// excluded ones, capped at 500.
        /// </summary>
        public async Task<QuickOrderProductListPresenter> CopyAllAsync(List<OrderProductItemBase> exceptedOrderProductItems)
        {
            ReadFieldValues(out decimal? quantity, out decimal? decimalReserved, out int? integerReserved, out DateTime? deliveryDate);


            List<EditableOrderItemCreatingData> forCreateItems = new List<EditableOrderItemCreatingData>();
            var filteredItems = this._availableProducts.Except(exceptedOrderProductItems.Select(x => x.UniqueIdentifier)).Take(500).ToList();
            List<Boolean> manuallyCreatedEnteredItemFlags = new List<Boolean>();

            foreach (var uniqueIdentifier in filteredItems)
            {
                var orderItemId = this._quickOrderProductListPresenter.GetItemInternalIdFromUniqueIdentifier(uniqueIdentifier);
                if (orderItemId == null)
                {
                    // create the product with zero quantity in 'Order.EditableOrderDraftCache'
                    await this.CreateEditableOrderItemCreatingDataAsync(forCreateItems, uniqueIdentifier, 0, null, null, null, null);
                    manuallyCreatedEnteredItemFlags.Add(false);
                }
                await this.CreateEditableOrderItemCreatingDataAsync(forCreateItems, uniqueIdentifier, quantity, decimalReserved, integerReserved, deliveryDate, orderItemId);
                manuallyCreatedEnteredItemFlags.Add(true);
            }
            List<string> createdOrderProductItemIds = await InsertNewOrderItemsAsync(manuallyCreatedEnteredItemFlags, forCreateItems, quantity, isCopyAction: true); ;
            return this._quickOrderProductListPresenter.Copy(createdOrderProductItemIds);
        }

        /// <summary>
        /// Creates the business items, then for each one either refreshes the cached product row or
        /// returns its identifier so the caller can add it to the copied list presenter.
        /// </summary>
        private async Task<List<String>> InsertNewOrderItemsAsync(List<Boolean> manuallyCreatedEnteredItemFlags, List<EditableOrderItemCreatingData> forCreateItems, decimal? quantity, Boolean isCopyAction = false)
        {
            List<string> additionalOrderProductItemIds = new List<string>();
            List<EditableStandardOrderItem> createdOrderItems = await this._editableOrderDraft.CreateNewEditableOrderItemsAsync(forCreateItems);
            // i walks in step with createdOrderItems to pick the matching flag, so it relies on
            // the created items coming back in the same order as forCreateItems.
            int i = 0;
            foreach (var createdOrderItem in createdOrderItems)
            {

                // The row identifier joins the product and order item ids with an underscore. For
                // example, product 42 with order item 7 gives "42_7", while the product-only key
                // used for the cache lookup is "42".
                string uniqueIdentifier = $"{createdOrderItem.BlEditableOrderItem.ProductInternalId}{'_'}{createdOrderItem.OrderItemInternalId}";
                string productUniqueIdentifier = $"{createdOrderItem.BlEditableOrderItem.ProductInternalId}";

                if (this._editableOrderDraft.OrderProductsCache.ContainsProduct(productUniqueIdentifier))
                {
                    var itemCoreProduct = ((OrderProductItemBase)this._editableOrderDraft.OrderProductsCache.GetProduct(productUniqueIdentifier));
                    // For copy actions the quantity is passed as null rather than the entered
                    // value.
                    await itemCoreProduct.ReinitAfterBulkInsertNewOrderItemAsync(createdOrderItem, isCopyAction? null : quantity);
                }
                else
                {
                    additionalOrderProductItemIds.Add(uniqueIdentifier);
                    // Only entries flagged true, the ones carrying the user's values, are recorded
                    // in the zero-quantity cache; the zero-quantity placeholders from the copy
                    // methods are flagged false and skipped. The Contains check keeps the
                    // identifier from being added twice.
                    if (quantity == 0 && manuallyCreatedEnteredItemFlags[i] && !this._editableOrderDraft.ManuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache.Contains(uniqueIdentifier))
                        this._editableOrderDraft.ManuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache.Add(uniqueIdentifier);

                    // Ordered is signalled from the quantity of the created item itself, not from
                    // the entered value.
                    if (createdOrderItem.Quantity > 0)
                        this._quickOrderProductListPresenter.RaiseOrderProductIsOrderedChangedEvent(new IsOrderedChangedEventArgs(uniqueIdentifier, true));
                }
                i++;
            }
            return additionalOrderProductItemIds;
        }

        /// <summary>
        /// Loads the draft's business order item collection once and keeps it in
        /// _editableOrderItemCollection, so later lookups reuse it without calling LoadItems again.
        /// </summary>
        private async Task<BusinessLayer.Documents.Orders.EditableOrderItem> GetOrderedOrderItemAsync(int orderItemId)
        {
            BusinessLayer.Documents.Orders.EditableOrderItem result = null;
            await CustomTaskScheduler.Schedule(
            delegate
            {
                if (this._editableOrderItemCollection == null)
                {
                    this._editableOrderItemCollection = this._editableOrderDraft.BlOrderDraft.OrderItems;
                    this._editableOrderItemCollection.LoadItems();
                }
                result = this._editableOrderItemCollection.GetOrderItem(orderItemId);
            });
            return result;
        }

        /// <summary>
        /// Finds the business item for an existing order item and keeps the ordered-state events
        /// and the zero-quantity cache in line with the new quantity. It uses only quantity and
        /// delivery date; reserved values reach the item later through BulkUpdateRows.
        /// </summary>
        private async Task<BusinessLayer.Documents.Orders.EditableOrderItem> UpdateOrderItemAsync(string uniqueIdentifier, int orderItemId, decimal? quantity, DateTime? deliveryDate)
        {
            BusinessLayer.Documents.Orders.EditableOrderItem result;
            bool cacheContainsProduct = this._editableOrderDraft.OrderProductsCache.ContainsProduct(uniqueIdentifier);
            if (cacheContainsProduct == false)
            {
                // The draft's current item is used when it has one; otherwise the item comes from
                // the lazily loaded collection.
                BusinessLayer.Documents.Orders.EditableOrderItem actualEditableOrderItem = this._editableOrderDraft.GetActualEditableOrderItem(orderItemId);
                if (actualEditableOrderItem == null)
                    actualEditableOrderItem = await this.GetOrderedOrderItemAsync(orderItemId);
                result = actualEditableOrderItem;
            }
            else
            {
                OrderProductItemBase orderProductItem = (OrderProductItemBase)this._editableOrderDraft.OrderProductsCache.GetProduct(uniqueIdentifier);
                // A product already in the cache gets the new values applied to its presenter
                // item, and the business item is read back from it.
                await orderProductItem.ReinitAfterBulkUpdateAsync(quantity, deliveryDate);
                result = (await orderProductItem.GetEditableOrderItemAsync()).BlEditableOrderItem;
            }

            // Raises ordered=true when the item's quantity is 0 and the new one is positive, and
            // ordered=false for the reverse. A null quantity raises nothing, because both
            // comparisons with null are false.
            if (result.Quantity == 0 && quantity > 0)
                this._quickOrderProductListPresenter.RaiseOrderProductIsOrderedChangedEvent(new IsOrderedChangedEventArgs(uniqueIdentifier, true));
            else if (result.Quantity > 0 && quantity == 0)
                this._quickOrderProductListPresenter.RaiseOrderProductIsOrderedChangedEvent(new IsOrderedChangedEventArgs(uniqueIdentifier, false));

            // A zero quantity records the identifier only for products missing from the products
            // cache. A positive quantity removes it whether or not the product is cached.
            if (quantity == 0 && cacheContainsProduct == false && this._editableOrderDraft.ManuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache.Contains(uniqueIdentifier) == false)
                this._editableOrderDraft.ManuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache.Add(uniqueIdentifier);
            else if (quantity > 0 && this._editableOrderDraft.ManuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache.Contains(uniqueIdentifier))
                this._editableOrderDraft.ManuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache.Remove(uniqueIdentifier);
            return result;
        }

        /// <summary>
        /// Appends one creating-data entry for the product behind uniqueIdentifier. When
        /// dataFromOrderItemInternalId is given and resolves to an item, that item supplies the
        /// unit and, for standard items only, the item type.
        /// </summary>
        private async Task CreateEditableOrderItemCreatingDataAsync(List<EditableOrderItemCreatingData> forCreateItems, string uniqueIdentifier, decimal? quantity, decimal? decimalReserved, int? integerReserved, DateTime? deliveryDate, int? dataFromOrderItemInternalId = null)
        {
            BusinessLayer.Documents.Orders.OrderProduct product = null;
            CodelistItem orderItemType = null;
            // Unit stays null unless it is copied from a source item.
            ProductPackage unit = null!;

            await CustomTaskScheduler.Schedule(delegate
            {
                product = this._loadedProductCollection.GetProductByInternalId(this._quickOrderProductListPresenter.GetProductInternalIdFromUniqueIdentifier(uniqueIdentifier));
            });

            if (dataFromOrderItemInternalId != null)
            {
                BusinessLayer.Documents.Orders.EditableOrderItem dataFromOrderItem = await this.GetOrderedOrderItemAsync(dataFromOrderItemInternalId.Value);
                if (dataFromOrderItem != null)
                    await CustomTaskScheduler.Schedule(delegate
                    {
                        // For non-standard source items the type stays null, so the fallback below
                        // picks the first available type, while the unit is still copied.
                        orderItemType = dataFromOrderItem.Type.Type.Equals(OrderItemTypeType.Standard) ? ((OrderStandardItemType)dataFromOrderItem.Type).Value : null;
                        unit = dataFromOrderItem.Unit;
                    });
            }

            // Also runs when no source id was given or the source item was not found. It takes the
            // first order item type available for the product.
            if (orderItemType == null)
                await CustomTaskScheduler.Schedule(delegate
                {
                    CodelistItemCollection availableOrderItemTypes = this._editableOrderDraft.BlOrderDraft.OrderItems.GetAvailableOrderItemTypesForProduct(product);
                    availableOrderItemTypes.LoadItems();
                    orderItemType = availableOrderItemTypes.First();
                });

            // A null quantity becomes 0 through GetValueOrDefault, while the reserved values and
            // delivery date stay nullable.
            EditableOrderItemCreatingData dataForCreate = ( new EditableOrderItemCreatingData(product, orderItemType, unit, quantity.GetValueOrDefault())
            {
                DecimalReserved = decimalReserved,
                IntegerReserved = integerReserved,
                DeliveryDate = deliveryDate
            });
            forCreateItems.Add(dataForCreate);
        }

        /// <summary>
        /// Reads the current values of the built fields into four nullable outputs; _fields must
        /// already be set by GetFieldsAsync. For example, with only Quantity configured and 5
        /// entered, it returns quantity 5 and nulls for the rest.
        /// </summary>
        private void ReadFieldValues(out decimal? quantity, out decimal? decimalReserved, out int? integerReserved, out DateTime? deliveryDate)
        {
            quantity = null;
            decimalReserved = null;
            integerReserved = null;
            deliveryDate = null;

            // Each case casts by field type and then switches on the field name. A later field of
            // the same name overwrites an earlier one, and any Date field sets the delivery date.
            foreach (var field in this._fields)
                switch (field.Value.Type)
                {
                    case FieldType.Integer:
                        switch (((IntegerEditableField)field.Value).FieldName)
                        {
                            case IntegerFieldName.Reserved:
                                integerReserved = ((IntegerEditableField)field.Value).Value;
                                break;
                            case IntegerFieldName.Quantity:
                                var quantityfield = ((IntegerEditableField)field.Value).Value;
                                // The integer quantity editor's value is widened to decimal,
                                // keeping null as null.
                                quantity = quantityfield == null ? (decimal?)null : quantityfield.Value;
                                break;
                        }
                        break;
                    case FieldType.Decimal:
                        switch (((DecimalEditableField)field.Value).FieldName)
                        {
                            case DecimalFieldName.Reserved:
                                decimalReserved = ((DecimalEditableField)field.Value).Value;
                                break;
                            // GetFieldsAsync builds no decimal quantity field, but one would still
                            // be read here.
                            case DecimalFieldName.Quantity:
                                quantity = ((DecimalEditableField)field.Value).Value;
                                break;
                        }
                        break;
                    case FieldType.Date:
                        deliveryDate = ((DateEditableField)field.Value).Value;
                        break;
                }
        }
        private readonly QuickOrderProductListPresenter _quickOrderProductListPresenter;
        private readonly EditableOrderDraft _editableOrderDraft;
        /// <summary>
        /// Unique identifiers of every product the All variants can act on, before exclusions.
        /// </summary>
        private readonly List<String> _availableProducts;
        private readonly OrderProductCollection _loadedProductCollection;
        private readonly IOrderItemFieldLabelFormatter _formatter;
        /// <summary>
        /// Null until GetFieldsAsync builds it.
        /// </summary>
        private Dictionary<OrderItemFieldTypeWithLabel, FieldBase> _fields;
        /// <summary>
        /// Null until GetOrderedOrderItemAsync first loads it.
        /// </summary>
        private EditableOrderItemCollection _editableOrderItemCollection;
    }
}
