using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Order item field type for the item type (standard row type, campaign, rejected). The type
    /// can be changed only from the quick entry of a standard product row.
    /// </summary>
    internal class OrderItemTypeOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        internal OrderItemTypeOrderItemFieldType()
            : base(XmlConfigurationValues.OrderItemFieldTypeValue)
        {
        }

        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            return new OneFromManyField<OrderItemTypeValue>(orderItem.ItemType, OneFromManyFieldName.OrderItemType);
        }

        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            return new OneFromManyField<OrderItemTypeValue>(orderItem.ItemType, OneFromManyFieldName.OrderItemType);
        }

        /// <summary>
        /// Campaign and rejected rows keep their type, so they get no field.
        /// </summary>
        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            OneFromManyEditableField<CodelistItem> field = null;

            if (orderItem is OrderProductItem orderProductItem)
            {
                field = new OneFromManyEditableField<CodelistItem>(
                    await orderProductItem.GetItemTypeAsync(),
                    OneFromManyFieldName.OrderItemType,
                    null,
                    null,
                    orderProductItem.SetItemTypeAsync,
                    orderProductItem.GetAvailableItemTypesAsync);
            }

            return field;
        }
    }
}
