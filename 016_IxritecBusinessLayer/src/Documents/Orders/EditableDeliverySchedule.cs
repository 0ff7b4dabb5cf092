/*
 * Represents one delivery date row of an order item in the draft's temporary schedule table. The
 * constructor loads the row's quantity. Setting Quantity writes the new value back through the
 * temporary repository, then has the owning order item recompute its quantity from its schedule.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Configurations;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Записи в таблице Расписание доставок, которые редактируются.
    /// </summary>
    public class EditableDeliverySchedule
    {
        /// <summary>
        /// Dates are compared with date(...,'localtime') on both sides, so any time of day on the
        /// same local calendar day matches the row.
        /// </summary>
        private const string TemporaryOrderItemStatement =
@"
         select TemporaryOrderItemDeliverySchedule.OrderItemInternalId as OrderItemInternalId,
                TemporaryOrderItemDeliverySchedule.DeliveryDate as DeliveryDate,
                TemporaryOrderItemDeliverySchedule.Quantity as Quantity
           from TemporaryOrderItemDeliverySchedule
          where TemporaryOrderItemDeliverySchedule.OrderInternalId = @orderId
            and TemporaryOrderItemDeliverySchedule.OrderItemInternalId = @orderItemId
            and date(TemporaryOrderItemDeliverySchedule.DeliveryDate,'localtime') = date(@deliveryDate,'localtime')";

        private readonly OrderDraft _order;
        private readonly EditableOrderItem _editableOrderItem;
        /// <summary>
        /// Backing value for Quantity. It is set from the database without going through the
        /// setter, so loading causes no write-back.
        /// </summary>
        private decimal _quantity;

        internal EditableDeliverySchedule(OrderDraft order, EditableOrderItem editableOrderItem, DateTime deliveryDate)
        {
            _order = order;
            _editableOrderItem = editableOrderItem;
            DeliveryDate = deliveryDate;

            using (
                var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(TemporaryOrderItemStatement, true,
                                                                                        new DbStringParameter("orderId", order.TemporaryOrderInternalId, true),
                                                                                        new DbIntParameter("orderItemId", editableOrderItem.OrderItemInternalId),
                                                                                        new DbDateParameter("deliveryDate", deliveryDate)))
            {
                // A missing row is an error here, so no object exists for a date without a stored
                // schedule entry.
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        /// <summary>
        /// Дата расписания доставки.
        /// </summary>
        public DateTime DeliveryDate { get; }


        /// <summary>
        /// Количество на дату расписания доставки
        /// </summary>
        public decimal Quantity
        {
            get => _quantity;
            set
            {
                // Assigning the current value does nothing, so no database write or recomputation
                // happens.
                if (_quantity != value)
                {
                    _quantity = value;
                    // The stored row is updated before SetOrderItemQuantityByDeliverySchedule is
                    // called on the order item.
                    _order.OrderTemporaryRepository.Value.UpdateOrderItemDeliveryScheduleQuantity(_order.TemporaryOrderInternalId, _editableOrderItem.OrderItemInternalId, DeliveryDate, _quantity);
                    _editableOrderItem.SetOrderItemQuantityByDeliverySchedule();
                }
            }
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null Quantity column is read as 0.
            _quantity = dataReaderRow.GetDecimalValue(
                "Quantity") ?? 0;
        }
    }
}
