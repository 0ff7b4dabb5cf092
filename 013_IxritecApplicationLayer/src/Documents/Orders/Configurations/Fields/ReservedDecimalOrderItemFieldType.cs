/*
 * Exposes an order item's reserved decimal value as a field, in three ways. A read-only item, or
 * an editable item asked for read-only, yields a labelled DecimalField only when a value exists,
 * and null otherwise. An editable item otherwise gets an editable field that writes the
 * business-layer item directly and then calls OnReservedDecimalChanged. The async path for order
 * product items always returns a field, even for a null value. Standard items get an editable
 * field saved through SetDecimalReservedAsync, and other types get a display-only field.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Represents reserved decimal order item field type.
    /// </summary>
    internal class ReservedDecimalOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReservedDecimalOrderItemFieldType"/> class.
        /// </summary>
        internal ReservedDecimalOrderItemFieldType()
            : base("ReservedDecimal")
        {
        }

        #endregion // ctor

        #region Overrides of ConfigurationOrderItemFieldType

        /// <see cref="ConfigurationOrderItemFieldType"/>
        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            FieldBase field = null;

            decimal? blDecimalField = orderItem.BlIReadOnlyOrderItem.DecimalField;

            // A missing value yields no field, so the caller receives null.
            if (blDecimalField.HasValue)
            {
                field = new DecimalField(blDecimalField, DecimalFieldName.Reserved);
                // Display-only fields use the ReadOnlyOrderItem label, and editable ones use the
                // EditableOrderItem label.
                field.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.DecimalFieldLabel;
            }

            return field;
        }

        /// <see cref="ConfigurationOrderItemFieldType"/>
        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            FieldBase field = null;

            // With readOnly set, an empty value produces no field at all, as in the read-only item
            // overload.
            if (readOnly)
            {
                decimal? blDecimalField = orderItem.BlEditableOrderItem.DecimalField;

                if (blDecimalField.HasValue)
                {
                    field = new DecimalField(blDecimalField, DecimalFieldName.Reserved);
                    field.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.DecimalFieldLabel;
                }
            }
            else
            {
                // The editable field is created even when the value is null so that the user can
                // enter one.
                field = new DecimalEditableField(
                    orderItem.BlEditableOrderItem.DecimalField,
                    DecimalFieldName.Reserved,
                    val =>
                        {
                            // The value is stored before OnReservedDecimalChanged runs, so
                            // anything reacting to the change reads the new value.
                            orderItem.BlEditableOrderItem.DecimalField = val;
                            orderItem.OnReservedDecimalChanged();
                        },
                    null,
                    null,
                    14,
                    4);
                field.Label = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem.DecimalFieldLabel;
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
                // Standard items get an editable field whose value is set through
                // SetDecimalReservedAsync, with the same 14 and 4 limits as the synchronous path.
                result = new DecimalEditableField(
                    await orderItem.GetDecimalReservedAsync(),
                    DecimalFieldName.Reserved,
                    null,
                    null,
                    orderItem.SetDecimalReservedAsync,
                    14,
                    4);
                result.Label = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem.DecimalFieldLabel;
            }
            else
            {
                // Unlike the synchronous read-only overloads, this path returns a field even when
                // the value is null.
                result = new DecimalField(
                    await orderItem.GetDecimalReservedAsync(), 
                    DecimalFieldName.Reserved);
                result.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.DecimalFieldLabel;
            }

            return result;
        }

        #endregion // Overrides of ConfigurationOrderItemFieldType
    }
}
