/*
 * Exposes an order item's reserved integer value as a field, in three ways. A read-only item, or
 * an editable item asked for read-only, yields a labelled IntegerField only when a value exists,
 * and null otherwise. An editable item otherwise gets an editable field that stores the value on
 * the business-layer item and then calls OnReservedIntegerChanged. The async path for order
 * product items always returns a field, even for a null value. Standard items get an editable
 * field saved through SetIntegerReservedAsync, and other types get a display-only field.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Represents reserved integer order item field type.
    /// </summary>
    internal class ReservedIntegerOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReservedIntegerOrderItemFieldType"/> class.
        /// </summary>
        internal ReservedIntegerOrderItemFieldType()
            : base("ReservedInteger")
        {
        }

        #endregion // ctor

        #region Overrides of ConfigurationOrderItemFieldType

        /// <see cref="ConfigurationOrderItemFieldType"/>
        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            FieldBase field = null;

            int? blIntegerField = orderItem.BlIReadOnlyOrderItem.IntegerField;

            // A null value yields no field, while zero still produces one.
            if (blIntegerField.HasValue)
            {
                field = new IntegerField(blIntegerField, IntegerFieldName.Reserved);
                // Display-only fields use the ReadOnlyOrderItem label.
                field.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.IntegerFieldLabel;
            }

            return field;
        }

        /// <see cref="ConfigurationOrderItemFieldType"/>
        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            FieldBase field = null;

            // With readOnly set, an empty value produces no field, as in the read-only item
            // overload.
            if (readOnly)
            {
                int? blIntegerField = orderItem.BlEditableOrderItem.IntegerField;

                if (blIntegerField.HasValue)
                {
                    field = new IntegerField(blIntegerField, IntegerFieldName.Reserved);
                    field.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.IntegerFieldLabel;
                }
            }
            else
            {
                // The editable field is created even when the value is null so that the user can
                // enter one.
                field = new IntegerEditableField(
                    orderItem.BlEditableOrderItem.IntegerField,
                    IntegerFieldName.Reserved,
                    val =>
                        {
                            // The value is stored before OnReservedIntegerChanged runs, so
                            // listeners see the new value.
                            orderItem.BlEditableOrderItem.IntegerField = val;
                            orderItem.OnReservedIntegerChanged();
                        },
                    null,
                    null);
                // Editable fields use the EditableOrderItem label.
                field.Label = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem.IntegerFieldLabel;
            }

            return field;
        }

        /// <summary>
        /// Gets the field depending on its type.
        /// </summary>
        /// <param name="orderItem">The order item.</param>
        /// <returns>The field object.</returns>
        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            FieldBase result;
            if (orderItem.ItemType == OrderProductItemType.Standard)
            {
                // Here int.MaxValue and int.MinValue are passed in the positions where the
                // quantity field passes 9999999 and 0. Values are written through
                // SetIntegerReservedAsync.
                result = new IntegerEditableField(
                    await orderItem.GetIntegerReservedAsync(),
                    IntegerFieldName.Reserved,
                    null,
                    null,
                    orderItem.SetIntegerReservedAsync,
                    int.MaxValue,
                    int.MinValue);
                result.Label = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem.IntegerFieldLabel;
            }
            else
            {
                // Non-standard items are display-only, and the field is returned even when the
                // value is null.
                result = new IntegerField(
                    await orderItem.GetIntegerReservedAsync(), 
                    IntegerFieldName.Reserved);
                result.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.IntegerFieldLabel;
            }

            return result;
        }

        #endregion // Overrides of ConfigurationOrderItemFieldType
    }
}
