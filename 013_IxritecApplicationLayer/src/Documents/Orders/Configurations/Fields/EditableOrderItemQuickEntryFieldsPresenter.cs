/*
 * Builds and keeps the quick-entry fields of one order product item, keyed by field type, and
 * keeps them in step with that item. The private constructor forces use of CreatePresenterAsync,
 * which asks the draft's configuration for the available field types, creates each field, and only
 * then subscribes to the item's events. Event handlers either copy the item's current values onto
 * existing fields or, for discount and price changes, rebuild a field and announce the swap
 * through FieldChanged on the UI context. Dispose removes the handlers from the item.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Core.Fields;

    /// <summary>
    /// Owns the field map for a single item; callers should dispose it so the item stops calling
    /// back into it.
    /// </summary>
    public class EditableOrderItemQuickEntryFieldsPresenter : IDisposable
    {
        private readonly OrderProductItemBase _orderProductItem;
        private readonly EditableOrderDraft _editableOrderDraft;
        /// <summary>
        /// A key whose value is null marks a field that must be rebuilt; PrepareFieldIfNeededAsync
        /// treats it the same as a missing key.
        /// </summary>
        private readonly Dictionary<OrderItemFieldType, FieldBase> _fields;
        private readonly IOrderItemFieldLabelFormatter _formatter;

        /// <summary>
        /// Private so that every instance comes from CreatePresenterAsync, with fields filled and
        /// events hooked.
        /// </summary>
        private EditableOrderItemQuickEntryFieldsPresenter(EditableOrderDraft editableOrderDraft, OrderProductItemBase orderProductItem, IOrderItemFieldLabelFormatter formatter)
        {
            _fields = new Dictionary<OrderItemFieldType, FieldBase>();
            _orderProductItem = orderProductItem;
            _editableOrderDraft = editableOrderDraft;
            _formatter = formatter;
        }

        /// <summary>
        /// Carries the old and the new field object when a field instance is replaced, so a view
        /// can swap the control it shows.
        /// </summary>
        public event EventHandler<QuickEntryItemFieldChangedArgs> FieldChanged;

        /// <summary>
        /// Builds the field on first request or after it was cleared, so asking for a type that was
        /// not among the available ones adds it to the map.
        /// </summary>
        public async Task<FieldBase> GetFieldAsync(OrderItemFieldType type)
        {
            await PrepareFieldIfNeededAsync(type);
            return _fields[type];
        }

        /// <summary>
        /// Returns a copy of the map, so adding or removing entries in the result leaves this
        /// presenter's map unchanged; the field objects themselves are shared.
        /// </summary>
        public async Task<Dictionary<OrderItemFieldType, FieldBase>> GetFieldsAsync()
        {
            return _fields.ToDictionary(x => x.Key, x => x.Value);
        }

        public void Dispose()
        {
            UnhookFromEvents();
        }

        /// <summary>
        /// Fields are created before events are hooked, and both finish before the presenter is
        /// returned to the caller.
        /// </summary>
        internal static async Task<EditableOrderItemQuickEntryFieldsPresenter> CreatePresenterAsync(EditableOrderDraft editableOrderDraft, OrderProductItemBase orderProductItem, IOrderItemFieldLabelFormatter formatter)
        {
            var presenter = new EditableOrderItemQuickEntryFieldsPresenter(editableOrderDraft, orderProductItem, formatter);
            await presenter.InitFieldsAsync();
            return presenter;
        }

        private async Task InitFieldsAsync()
        {
            _fields.Clear();

            // Only the types the configuration reports as available are created here; later calls
            // to GetFieldAsync can add others.
            foreach (var config in await _editableOrderDraft.Configuration.GetAvailableQuickEntryOrderItemFieldTypes(_formatter))
            {
                await PrepareFieldIfNeededAsync(config.Type);
            }
            
            // Must follow the loop, because HookToEvents subscribes to some events only when the
            // matching field type is already in the map.
            HookToEvents();
        }

        /// <summary>
        /// A field is fetched from the configuration when its key is absent or its value was set to
        /// null; an existing non-null field is kept as is.
        /// </summary>
        private async Task PrepareFieldIfNeededAsync(OrderItemFieldType type)
        {
            if (!_fields.ContainsKey(type))
            {
                var field = await _editableOrderDraft.Configuration.GetQuickEntryOrderItemFieldAsync(_orderProductItem, type, _formatter);
                _fields[type] = field;
            }
            else if (_fields[type] == null)
            {
                var field = await _editableOrderDraft.Configuration.GetQuickEntryOrderItemFieldAsync(_orderProductItem, type, _formatter);
                _fields[type] = field;
            }
        }

        /// <summary>
        /// Pushes the item's quantity into the quantity field, which may be integer or decimal
        /// depending on how it was built; other field kinds are left alone.
        /// </summary>
        private async void HandleOnQuantityUpdated(object sender, EventArgs e)
        {
            var field = await GetFieldAsync(OrderItemFieldType.Quantity);

            if (field.Type == FieldType.Integer)
            {
                var qtyField = (IntegerEditableField) field;
                // Widened to decimal so it can be compared with the item's quantity.
                var fieldValue = (decimal?) qtyField.Value;
                var quantity = _orderProductItem.Quantity;

                // Writing only on a difference avoids setting a value that already matches, e.g.
                // field 3 and quantity 3.0 give no write.
                if (fieldValue != quantity)
                {
                    // The cast drops any fraction, so a quantity of 2.7 is shown as 2 in an
                    // integer field.
                    await qtyField.SetValueAsync((int?) quantity);
                }
            }
            else if (field.Type == FieldType.Decimal)
            {
                var qtyField = (DecimalEditableField) field;

                if (qtyField.Value != _orderProductItem.Quantity)
                {
                    await qtyField.SetValueAsync(_orderProductItem.Quantity);
                }
            }
        }

        /// <summary>
        /// Copies the item's decimal reserved amount into its field when they differ.
        /// </summary>
        private async void HandleOnReservedDecimalUpdated(object sender, EventArgs e)
        {
            var field = await GetFieldAsync(OrderItemFieldType.ReservedDecimal);
            var resField = (DecimalEditableField)field;
            var reservedQty = await _orderProductItem.GetDecimalReservedAsync();

            if (resField.Value != reservedQty)
            {
                await resField.SetValueAsync(reservedQty);
            }
        }

        /// <summary>
        /// Same as the decimal case, for the integer reserved field.
        /// </summary>
        private async void HandleOnReservedIntegerUpdated(object sender, EventArgs e)
        {
            var field = await GetFieldAsync(OrderItemFieldType.ReservedInteger);
            var resField = (IntegerEditableField)field;
            var reservedQty = await _orderProductItem.GetIntegerReservedAsync();

            if (resField.Value != reservedQty)
            {
                await resField.SetValueAsync(reservedQty);
            }
        }

        /// <summary>
        /// A percentage discount change rebuilds the field instead of updating its value.
        /// </summary>
        private async void HandleOnPercentageDiscountChanged(object sender, EventArgs e)
        {
            await RaiseFieldChangedIfNeeded(OrderItemFieldType.PercentageDiscount);
        }

        /// <summary>
        /// Applies the item's current inventory-editing state to the inventory field, whether
        /// integer or decimal.
        /// </summary>
        private async void HandleOnInventoryEditingEnabled(object sender, EventArgs e)
        {
            var field = await GetFieldAsync(OrderItemFieldType.InventoryQuantity);
            var isEnabled = await _orderProductItem.GetIsInventoryEditingEnabledAsync();

            if (field.Type == FieldType.Integer)
            {
                ((IntegerEditableField)field).IsEnabled = isEnabled;
            }
            else if (field.Type == FieldType.Decimal)
            {
                ((DecimalEditableField)field).IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Mirrors the item's automatically-entered flag onto the quantity field.
        /// </summary>
        private async void HandleOnIsAutomaticallyEnteredChanged(object sender, EventArgs e)
        {
            var field = await GetFieldAsync(OrderItemFieldType.Quantity);

            if (field.Type == FieldType.Integer)
            {
                ((IntegerEditableField)field).IsAutomaticallyEntered = _orderProductItem.IsAutomaticallyEntered;
            }
            else if (field.Type == FieldType.Decimal)
            {
                ((DecimalEditableField)field).IsAutomaticallyEntered = _orderProductItem.IsAutomaticallyEntered;
            }
        }

        /// <summary>
        /// A special price discount change rebuilds the absolute price field.
        /// </summary>
        private async void HandleOnSpecialPriceDiscountChanged(object sender, EventArgs e)
        {
            await RaiseFieldChangedIfNeeded(OrderItemFieldType.AbsolutePrice);
        }

        /// <summary>
        /// Does nothing for a type that is not in the map. Otherwise it nulls the entry so
        /// GetFieldAsync fetches a fresh field, then reports old and new.
        /// </summary>
        private async Task RaiseFieldChangedIfNeeded(OrderItemFieldType type)
        {
            if (_fields.ContainsKey(type))
            {
                var oldField = _fields[type];
                _fields[type] = null;

                var field = await GetFieldAsync(type);

                var args = new QuickEntryItemFieldChangedArgs(type, oldField, field);
                // Copied to a local so the null check and the later call use the same delegate
                // list.
                var handler = FieldChanged;
                if (handler != null)
                {
                    // Posted to the UI context, so subscribers run there rather than on the thread
                    // that finished the rebuild.
                    ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, args));
                }
            }
        }

        /// <summary>
        /// Quantity, automatic-entry and value-change events are always subscribed; the rest depend
        /// on which fields exist.
        /// </summary>
        private void HookToEvents()
        {
            _orderProductItem.QuantityUpdated += HandleOnQuantityUpdated;
            _orderProductItem.IsAutomaticallyEnteredChanged += HandleOnIsAutomaticallyEnteredChanged;
            _orderProductItem.ValuesChanged += HandleOnValuesChanged;

            //Final orders are not editable and have disabled some of value change events at OrderProduct. 
            //On FO this handlers will be never executed and some fields will not listen any events.
            //Solution: subscribe to events if corresponding fields presented.

            if (_fields.ContainsKey(OrderItemFieldType.ReservedDecimal))
            {
                _orderProductItem.ReservedDecimalUpdated += HandleOnReservedDecimalUpdated;
            }

            if (_fields.ContainsKey(OrderItemFieldType.ReservedInteger))
            {
                _orderProductItem.ReservedIntegerUpdated += HandleOnReservedIntegerUpdated;
            }

            if (_fields.ContainsKey(OrderItemFieldType.PercentageDiscount))
            {
                _orderProductItem.PercentageDiscountChanged += HandleOnPercentageDiscountChanged;
            }

            if (_fields.ContainsKey(OrderItemFieldType.InventoryQuantity))
            {
                _orderProductItem.InventoryEditingEnabled += HandleOnInventoryEditingEnabled;
            }

            if (_fields.ContainsKey(OrderItemFieldType.AbsolutePrice))
            {
                _orderProductItem.SpecialPriceDiscountChanged += HandleOnSpecialPriceDiscountChanged;
            }
        }

        /// <summary>
        /// Removes every handler this class may have added, whether or not it was subscribed.
        /// </summary>
        private void UnhookFromEvents()
        {
            _orderProductItem.QuantityUpdated -= HandleOnQuantityUpdated;
            _orderProductItem.ReservedDecimalUpdated -= HandleOnReservedDecimalUpdated;
            _orderProductItem.ReservedIntegerUpdated -= HandleOnReservedIntegerUpdated;
            _orderProductItem.PercentageDiscountChanged -= HandleOnPercentageDiscountChanged;
            _orderProductItem.InventoryEditingEnabled -= HandleOnInventoryEditingEnabled;
            _orderProductItem.IsAutomaticallyEnteredChanged -= HandleOnIsAutomaticallyEnteredChanged;
            _orderProductItem.SpecialPriceDiscountChanged -= HandleOnSpecialPriceDiscountChanged;
            _orderProductItem.ValuesChanged -= HandleOnValuesChanged;
        }

        /// <summary>
        /// Updates each discount field's applied state by checking whether its DiscountId matches
        /// the AppliedDiscountInternalId of any discount currently applied to the item.
        /// </summary>
        private async void HandleOnValuesChanged(object sender, EventArgs e)
        {
            var discountFields = _fields.Values.Where(x => x is IDiscountField).ToList();

            // Skips loading applied discounts when the item has no discount fields.
            if(discountFields.Any())
            {
                var appliedDiscounts = await _orderProductItem.GetAppliedDiscountsAsync();

                foreach (var discountField in discountFields)
                {
                    if (discountField.Type == FieldType.Decimal)
                    {
                        var field = (EditableDiscountDecimalField)discountField;
                        var isApplied = appliedDiscounts.Any(x => x.AppliedDiscountInternalId == field.DiscountId);
                        field.OnIsAppliedChanged(isApplied);
                    }
                    else if (discountField.Type == FieldType.OneFromMany)
                    {
                        var field = (EditableDiscountOneFromManyField)discountField;
                        var isApplied = appliedDiscounts.Any(x => x.AppliedDiscountInternalId == field.DiscountId);
                        field.OnIsAppliedChanged(isApplied);
                    }
                }
            }
        }
    }
}
