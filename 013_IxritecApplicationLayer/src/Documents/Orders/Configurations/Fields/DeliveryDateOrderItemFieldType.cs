/*
 * Builds the delivery-date field for a single order product item, and only asynchronously. The
 * synchronous GetField overloads inherited from the base type are not supported. Standard items
 * get an editable date field, and every other item type gets a read-only one.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    internal class DeliveryDateOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        public DeliveryDateOrderItemFieldType() : base("DeliveryDate")
        {
        }

        /// <summary>
        /// Callers must use GetFieldAsync, because both synchronous overloads throw
        /// NotSupportedException.
        /// </summary>
        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            throw new NotSupportedException();
        }

        public override FieldBase GetField(string fieldIdParameter,
                                           EditableOrderItem orderItem,
                                           bool readOnly)
        {
            throw new NotSupportedException();
        }

        public async override Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            // Only Standard items can be edited. For example, any other item type falls through to
            // the read-only DateField below.
            if (orderItem.ItemType == OrderProductItemType.Standard)
            {
                // The cast is needed to reach SetDeliveryDateAsync. No synchronous setter is
                // passed, only the asynchronous one.
                OrderProductItem orderProductStandardItem = (OrderProductItem)orderItem;
                return new DateEditableField(await orderItem.GetDeliveryDateAsync(),
                                             DateFieldName.DeliveryDate,
                                             null,
                                             null,
                                             orderProductStandardItem.SetDeliveryDateAsync,
                                             true);
            }
            else
            {
                return new DateField(await orderItem.GetDeliveryDateAsync(), 
                                     DateFieldName.DeliveryDate);
            }
        }
    }
}
