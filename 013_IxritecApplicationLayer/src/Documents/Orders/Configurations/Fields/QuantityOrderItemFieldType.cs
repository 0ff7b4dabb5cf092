/*
 * Builds the quantity field of an order item in three ways: from a read-only item, from an
 * editable item, and asynchronously from an order product item. The editable and async paths pick
 * a decimal or an integer field from the product's IsWithFractionalQuantity. The read-only path
 * always uses a decimal field. Rejected items show RejectedQuantity instead of Quantity. The
 * editable path turns the field into a display-only field when readOnly is set or when the item is
 * not Standard. Outside quick order mode it does the same when the item has delivery schedules,
 * loading them first if they are not yet in memory. QuickEntryItemFieldChangedArgs is an immutable
 * carrier of a field type with its old and new field.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Represents quantity order item field type.
    /// </summary>
    internal class QuantityOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="QuantityOrderItemFieldType"/> class.
        /// </summary>
        internal QuantityOrderItemFieldType()
            : base(OrderItemFieldType.Quantity.ToString())
        {
        }

        #endregion // ctor

        #region Overrides of ConfigurationOrderItemFieldType

        /// <see cref="ConfigurationOrderItemFieldType"/>
        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            // The read-only path always builds a decimal field, even for whole-number products.
            // Rejected items are cast to ReadOnlyRejectedOrderItem so that their rejected quantity
            // is shown.
            return new DecimalField(
                orderItem.ItemType.Type.Equals(OrderItemType.Rejected) ? 
                    ((ReadOnlyRejectedOrderItem)orderItem).RejectedQuantity :
                    orderItem.Quantity, 
                DecimalFieldName.Quantity)
            {
                // The label comes from the business-layer Order, not from the item.
                Label = Ixritec.BusinessLayer.Documents.Orders.Order.DecimalFieldLabel
            };
        }

        /// <see cref="ConfigurationOrderItemFieldType"/>
        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            FieldBase field;

            // The product's fractional flag below chooses between decimal and integer fields in
            // both branches.
            Product product = orderItem.BlEditableOrderItem.Product;

            // This stays false in quick order mode, so there delivery schedules never force the
            // field to be display-only.
            bool paymentTermDeliveryScheduleCondition = false;
            
            // The delivery schedule check runs only outside quick order mode. When the schedules
            // are not yet in memory, LoadItems fetches them as a side effect.
            if(!orderItem.IsQuickOrderModeEnabled)
            {
                // If DeliverySchedules are loaded
                // then check there are DeliverySchedules. 
                if (!orderItem.BlEditableOrderItem.DeliverySchedules.IsLoaded)
                {
                    // Check DeliverySchedules have been created (are available) 
                    // for this order and loaded those into memory
                    paymentTermDeliveryScheduleCondition = orderItem.BlEditableOrderItem.DeliverySchedules
                                                                    .LoadItems()
                                                                    .Count() > 0;
                }
                else
                {
                    // Check DeliverySchedules are in memory
                    paymentTermDeliveryScheduleCondition = orderItem.BlEditableOrderItem.DeliverySchedules
                                                                    .Any();
                }
            }
            
            // If PaymentTerm for the order requires creation of asap DeliverySchedules then regardless the OrderItemType
            // the quantity field must be read only
            if (readOnly || !orderItem.ItemType.Type.Equals(OrderItemType.Standard)
                || paymentTermDeliveryScheduleCondition)
            {
                // This is the display-only branch. Fractional products keep their decimal value as
                // it is.
                if (product.IsWithFractionalQuantity)
                {
                    field = new DecimalField(
                        orderItem.ItemType.Type.Equals(OrderItemType.Rejected)
                            ? ((EditableRejectedOrderItem) orderItem).RejectedQuantity
                            : orderItem.Quantity, 
                        DecimalFieldName.Quantity);
                }
                else
                {
                    // For whole-number products, a rejected quantity that is null stays null. The
                    // (int) conversions drop any fractional part, so 2.7 would show as 2.
                    field = new IntegerField(
                        orderItem.ItemType.Type.Equals(OrderItemType.Rejected)
                            ?
                                ((EditableRejectedOrderItem) orderItem).RejectedQuantity == null
                                    ? null
                                    : (int?) ((EditableRejectedOrderItem) orderItem).RejectedQuantity
                            : (int) orderItem.Quantity, 
                        IntegerFieldName.Quantity);
                }
            }
            else
            {
                // This branch is reached only when readOnly is false, the item is Standard and no
                // delivery schedule forces display-only.
                if (product.IsWithFractionalQuantity)
                {
                    // The first delegate writes the value straight into the business-layer item's
                    // Quantity. The second calls SetQuantityAsync on the standard item. The field
                    // allows 10 digits with 3 decimal places.
                    field = new DecimalEditableField(
                        orderItem.ItemType.Type.Equals(OrderItemType.Rejected)
                            ? ((EditableRejectedOrderItem) orderItem).RejectedQuantity
                            : orderItem.Quantity,
                        DecimalFieldName.Quantity,
                        null,
                        val => orderItem.BlEditableOrderItem.Quantity = val.Value,
                        val => orderItem.ItemType.Type.Equals(OrderItemType.Standard)
                                   ?
                               ((EditableStandardOrderItem)orderItem).SetQuantityAsync(val.Value)
                                   : null,
                        numberOfDigits: 10,
                        numberOfDecimalPlaces: 3)
                    {
                        IsEnabled = false
                    };


                }
                else
                {
                    // This is the integer counterpart of the editable field, with the same two
                    // write-back delegates. It passes the same 9999999 and 0 as the async integer
                    // field, but false where that one passes true.
                    field = new IntegerEditableField(
                        orderItem.ItemType.Type.Equals(OrderItemType.Rejected)
                            ?
                                ((EditableRejectedOrderItem) orderItem).RejectedQuantity == null
                                    ? null : (int?)((EditableRejectedOrderItem) orderItem).RejectedQuantity
                            : (int)orderItem.Quantity,
                        IntegerFieldName.Quantity,
                        null,
                        val => orderItem.BlEditableOrderItem.Quantity = val.Value,
                        val => orderItem.ItemType.Type.Equals(OrderItemType.Standard) ? ((EditableStandardOrderItem)orderItem).SetQuantityAsync(val.Value) : null,
                        9999999,
                        0,
                        false);
                }   
            }

            // The label is set once after all branches, so every variant gets the order's
            // DecimalFieldLabel, integer fields included.
            field.Label = Ixritec.BusinessLayer.Documents.Orders.Order.DecimalFieldLabel;

            return field;
        }

        /// <summary>
        /// Gets the field depending on its type.
        /// </summary>
        /// <param name="orderItem">The order item.</param>
        /// <returns>The field object.</returns>
        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            // The fractional flag is read inside the delegate handed to
            // CustomTaskScheduler.Schedule. Awaiting it guarantees isWithFractionalQty holds the
            // product's value before the branch below.
            Product productObject = orderItem.BlProduct;
            bool isWithFractionalQty = false;
            await CustomTaskScheduler.Schedule(() => 
                isWithFractionalQty = productObject.IsWithFractionalQuantity
                );

            FieldBase result;
            if (isWithFractionalQty)
            {
                if (orderItem.ItemType == OrderProductItemType.Standard)
                {
                    // Standard items get an editable decimal field with no save or revert
                    // delegates. Values go through SetQuantityAsync on the item cast to
                    // OrderProductItem. IsAutomaticallyEntered is copied so the field can reflect
                    // how the quantity was entered.
                    result = new DecimalEditableField(
                        orderItem.Quantity,
                        DecimalFieldName.Quantity,
                        save: null,
                        revert: null,
                        setValue:
                            val => ((OrderProductItem)orderItem).SetQuantityAsync(val),
                        numberOfDigits: 10,
                        numberOfDecimalPlaces: 3)
                        {
                            IsAutomaticallyEntered = orderItem.IsAutomaticallyEntered
                        };
                }
                else
                {
                    // Non-standard items are display-only. Rejected items show RejectedQuantity.
                    result = new DecimalField(
                        orderItem.ItemType == OrderProductItemType.Rejected
                            ? ((RejectedOrderProductItem)orderItem).RejectedQuantity
                            : orderItem.Quantity,
                        DecimalFieldName.Quantity);
                }
            }
            else
            {
                if (orderItem.ItemType == OrderProductItemType.Standard)
                {
                    // For a standard whole-number item, the (int?) conversion drops any fractional
                    // part of the stored quantity before it is edited.
                    result = new IntegerEditableField(
                        (int?)orderItem.Quantity,
                        IntegerFieldName.Quantity,
                        null,
                        null,
                        val => ((OrderProductItem)orderItem).SetQuantityAsync(val),
                        9999999,
                        0,
                        true)
                        {
                            IsAutomaticallyEntered = orderItem.IsAutomaticallyEntered
                        };
                }
                else
                {
                    // Non-standard whole-number items are display-only, with the rejected quantity
                    // for rejected items.
                    result = new IntegerField(
                        orderItem.ItemType == OrderProductItemType.Rejected
                            ? (int?)((RejectedOrderProductItem)orderItem).RejectedQuantity
                            : (int?)orderItem.Quantity,
                        IntegerFieldName.Quantity);
                }
            }

            return result;
        }

        #endregion // Overrides of ConfigurationOrderItemFieldType
    }

    /// <summary>
    /// Carries a field type together with the field before and after a change. All three values are
    /// set once in the internal constructor and can only be read afterwards.
    /// </summary>
    public class QuickEntryItemFieldChangedArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuickEntryItemFieldChangedArgs"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="oldField">The old field value.</param>
        /// <param name="newField">The new field value.</param>
        internal QuickEntryItemFieldChangedArgs(OrderItemFieldType type, FieldBase oldField, FieldBase newField)
        {
            this.OrderItemFieldType = type;
            this.OldField = oldField;
            this.NewField = newField;
        }

        #region Properties

        /// <summary>
        /// Gets the type of the order item field.
        /// </summary>
        public OrderItemFieldType OrderItemFieldType { get; }

        /// <summary>
        /// Gets the old field.
        /// </summary>
        public FieldBase OldField { get; }

        /// <summary>
        /// Gets the new field.
        /// </summary>
        public FieldBase NewField { get; }

        #endregion // Properties
    }
}
