/*
 * Keeps the delivery schedule rows of one draft order item, keyed by delivery date and sorted by
 * date ascending. It builds on BusinessObjectCollection, which selects the keys from the temporary
 * schedule table filtered by order and item. Items are materialized through Load as
 * EditableDeliverySchedule objects. Adding and removing first change the temporary table and the
 * collection. When pricing by delivery date is allowed, they then reset and recalculate the item's
 * base price. They also reset the item's validation and, in Classic screen mode, recompute the
 * item quantity from the schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Configurations;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Коллекция редактируемших записей в таблице Расписание доставок.
    /// </summary>
    public class EditableDeliveryScheduleCollection : BusinessObjectCollection<DateTime, EditableDeliverySchedule>
    {
        private const string DataSourceStatement =
@"
         TemporaryOrderItemDeliverySchedule as TemporaryOrderItemDeliverySchedule";

        private const string OnlyOrderRowStatement =
@"
         and TemporaryOrderItemDeliverySchedule.OrderInternalId = @orderId
         and TemporaryOrderItemDeliverySchedule.OrderItemInternalId = @orderItemId";

        private readonly OrderDraft _order;

        private readonly EditableOrderItem _editableOrderItem;

        /// <summary>
        /// The key column, data source and filter go to the base class with the order and item ids
        /// as parameters, so only this item's rows are listed.
        /// </summary>
        internal EditableDeliveryScheduleCollection(OrderDraft order, EditableOrderItem editableOrderItem)
            : base(
                "TemporaryOrderItemDeliverySchedule.DeliveryDate as DeliveryDate", DataSourceStatement, OnlyOrderRowStatement,
                new DbStringParameter("orderId", order.TemporaryOrderInternalId, true),
                new DbIntParameter("orderItemId", editableOrderItem.OrderItemInternalId))
        {
            _order = order;
            _editableOrderItem = editableOrderItem;
            // Ascending date order also decides which row GetEditableDeliveryScheduleAtIndex
            // returns for a given index.
            SetItemsOrder(new List<SortingDescription>() { new SortingDescription(
                "DeliveryDate", SortingDirection.Ascending) });
        }

        /// <summary>
        /// Получение строки в Деталях по заказу согласно даты расписания доставки
        /// </summary>
        /// <param name="deliveryDate">Дата расписания доставки</param>
        /// <returns>Строка в Деталях по заказу</returns>
        public EditableDeliverySchedule GetEditableDeliverySchedule(DateTime deliveryDate)
        {
            return GetObjectByInternalId(deliveryDate);
        }

        /// <summary>
        /// Получить строку в Расписаниях доставок по указанному индексу
        /// </summary>
        /// <param name="index">Индекс строки</param>
        /// <returns>Строка в Расписаниях доставок</returns>
        public EditableDeliverySchedule GetEditableDeliveryScheduleAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Добавление новой редактируемой записи Расписаний доставок.
        /// </summary>
        /// <param name="editableOrderItemDeliveryScheduleDatas">Редактируемая запись Расписаний доставок</param>
        public IEnumerable<EditableDeliverySchedule> AddNewDeliverySchedule(IEnumerable<EditableDeliveryScheduleCreatingData> editableOrderItemDeliveryScheduleDatas)
        {
            // The input is copied once, so the conflict check and the insert loop see the same
            // items.
            var items = editableOrderItemDeliveryScheduleDatas.ToList();
            // A date already in the collection rejects the whole batch before anything is
            // inserted. For example, with 1 March stored, adding 2 March and 1 March throws and
            // leaves both the table and the collection unchanged.
            if (items.Any(x => GetPrimaryKeys().Contains(x.DeliverySchedule)))
            {
                throw new InvalidOperationException();
            }

            var result = new List<EditableDeliverySchedule>();
            foreach (var orderItemDeliveryScheduleData in items)
            {
                _order.OrderTemporaryRepository.Value.InsertNewOrderItemDeliverySchedule(
                    _order.TemporaryOrderInternalId,
                    _editableOrderItem.OrderItemInternalId,
                    orderItemDeliveryScheduleData.DeliverySchedule,
                    orderItemDeliveryScheduleData.Quantity);

                // The object is built after the insert and reads the new row back, so its Quantity
                // comes from the table.
                var editableDeliverySchedule = new EditableDeliverySchedule(_order, _editableOrderItem, orderItemDeliveryScheduleData.DeliverySchedule);
                result.Add(editableDeliverySchedule);
                InsertItem(editableDeliverySchedule);
            }

            
            // These steps run after all rows are in place, even for empty input, so pricing is
            // recalculated once per call rather than once per date.
            if (_order.IsItemDeliveryDatePricingAllowed)
            {
                _order.OrderTemporaryRepository.Value.SetBasePriceOrderItem(_order, _editableOrderItem.Product, _editableOrderItem);
                // Перерасчет цен, доступ к структуре Черновик.
                _order.CommonPricingRepository.RecalculateOrderItems(new[] { _editableOrderItem }, false);
            }
            _order.ValidationManager.ResetOrderItemValidation(_editableOrderItem.OrderItemInternalId);
            // Only in Classic screen mode does the item recompute its quantity from the schedule
            // here.
            if (Configuration.OrderScreenMode == OrderScreenMode.Classic)
                _editableOrderItem.SetOrderItemQuantityByDeliverySchedule();
            return result;
        }

        /// <summary>
        /// Удаление записей коллекции Расписаний доставок.
        /// </summary>
        /// <param name="items">Коллекция строк в Расписаниях доставок</param>
        public void RemoveDeliverySchedule(IEnumerable<EditableDeliverySchedule> items)
        {
            foreach (var item in items)
            {
                // Each row is deleted from the temporary table and then from the collection. The
                // follow-up steps below mirror those in AddNewDeliverySchedule.
                _order.OrderTemporaryRepository.Value.DeleteOrderItemDeliverySchedule(_order.TemporaryOrderInternalId, _editableOrderItem.OrderItemInternalId, item.DeliveryDate);
                DeleteItem(item);
            }

            if (_order.IsItemDeliveryDatePricingAllowed)
            {
                _order.OrderTemporaryRepository.Value.SetBasePriceOrderItem(_order, _editableOrderItem.Product, _editableOrderItem);
                // Перерасчет цен, доступ к структуре Черновик.
                _order.CommonPricingRepository.RecalculateOrderItems(new[] { _editableOrderItem }, false);
            }

            _order.ValidationManager.ResetOrderItemValidation(_editableOrderItem.OrderItemInternalId);
            if (Configuration.OrderScreenMode == OrderScreenMode.Classic)
                _editableOrderItem.SetOrderItemQuantityByDeliverySchedule();
        }

        /// <summary>
        /// Called by the base class for a key. The constructor throws RecordNotFoundException if no
        /// row exists for that date.
        /// </summary>
        protected override EditableDeliverySchedule Load(DateTime primaryKey)
        {
            return new EditableDeliverySchedule(_order, _editableOrderItem, primaryKey);
        }
    }
}
