/*
 * Builds the inventory quantity field for an order product item, asynchronously only. It reads
 * whether the product allows fractional quantities and picks a decimal or an integer field.
 * Standard items get an editable field whose changes go back through SetInventoryAsync, and other
 * item types get a plain display field.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    using System;
    using System.Threading.Tasks;

    using Core.AyncSupport;
    using Core.Fields;
    using BusinessLayer.Documents.Orders;
    using EditableOrderItem = Ixritec.ApplicationLayer.Documents.Orders.EditableOrderItem;
    using ReadOnlyOrderItem = Ixritec.ApplicationLayer.Documents.Orders.ReadOnlyOrderItem;

    internal class InventoryQuantityOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        internal InventoryQuantityOrderItemFieldType()
            : base("InventoryQuantity")
        {
        }

        /// <summary>
        /// Only the asynchronous path is supported; both synchronous overloads throw.
        /// </summary>
        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            throw new NotSupportedException();
        }

        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            throw new NotSupportedException();
        }

        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            // The item's business-layer product is assumed to be an OrderProduct.
            var product = (OrderProduct) orderItem.BlProduct;
            bool isWithFractionalQty = false;

            // The product flag is read inside a task scheduled on CustomTaskScheduler, and the
            // result is captured in the local variable.
            await CustomTaskScheduler.Schedule(() =>
                {
                    isWithFractionalQty = product.IsWithFractionalQuantity;
                });

            // Read once when the field is built; later changes come through the quick-entry
            // presenter's inventory-editing handler.
            var isEnabled = await orderItem.GetIsInventoryEditingEnabledAsync();
            FieldBase field;

            // Fractional products get decimal fields; all others get integer fields.
            if(isWithFractionalQty)
            {
                if(orderItem.ItemType == OrderProductItemType.Standard)
                {
                    // Editing the field calls SetInventoryAsync on the item with the new value.
                    field = new DecimalEditableField
                        (await orderItem.GetInventoryAsync(),
                         DecimalFieldName.InventoryQuantity,
                         null,
                         null,
                         newValue => orderItem.SetInventoryAsync(newValue),
                         10,
                         3)
                    {
                        IsEnabled = isEnabled
                    };
                }
                else
                {
                    // Non-standard items show the inventory without editing.
                    field = new DecimalField
                        (await orderItem.GetInventoryAsync(), DecimalFieldName.InventoryQuantity);
                }
            }
            else
            {
                int? intVal;
                if(orderItem.ItemType == OrderProductItemType.Standard)
                {
                    // The cast drops any fraction, so an inventory of 4.9 becomes 4.
                    intVal = (int?)await orderItem.GetInventoryAsync();
                    field = new IntegerEditableField
                        (intVal,
                         IntegerFieldName.InventoryQuantity,
                         null,
                         null,
                         newValue => orderItem.SetInventoryAsync(newValue),
                         9999999,
                         0)
                    {
                        IsEnabled = isEnabled
                    };
                }
                else
                {
                    // Same conversion as the editable case, for a display-only field.
                    intVal = (int?)await orderItem.GetInventoryAsync();
                    field = new IntegerField(intVal, IntegerFieldName.InventoryQuantity);
                }
            }

            return field;
        }
    }
}
