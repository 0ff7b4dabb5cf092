using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Класс использующийся для создания данных, использующихся для заполнения заголовка черновика заказа
    /// </summary>
    public class EditableOrderHeaderCreatingData
    {
        /// <summary>
        /// Покупатель
        /// </summary>
        public Customer? Wholesaler { get; set; }

        /// <summary>
        /// Дата доставки
        /// </summary>
        public DateTime? DeliveryDate { get; set; }

        /// <summary>
        /// Адрес доставки
        /// </summary>
        public string? DeliveryRemark { get; set; }

        /// <summary>
        /// Покупатель, которому выставлен счет
        /// </summary>
        public Customer? BillTo { get; set; }

        /// <summary>
        /// Покупатель, у которого находится Заказ
        /// </summary>
        public Customer? ShipTo { get; set; }

        /// <summary>
        /// Лицо оплачивающее заказ.
        /// </summary>
        public Customer? Payer { get; set; }

        /// <summary>
        /// Номер заказа покупателя
        /// </summary>
        public string? CustomerPONumber { get; set; }

        /// <summary>
        /// Зарезервированное поле для определения вида заказа
        /// </summary>
        public string? TextReserved { get; set; }

        /// <summary>
        /// Обычное зарезервированное поле
        /// </summary>
        public int? IntegerReserved { get; set; }

        /// <summary>
        /// Обычное зарезервированное поле
        /// </summary>
        public decimal? DecimalReserved { get; set; }

        /// <summary>
        /// Текст примечания к заказу
        /// </summary>
        public string? Note { get; set; }

        /// <summary>
        /// Идентификатор получателя сообщения
        /// </summary>
        public List<string>? NotificationRecipients { get; set; }
    }
}
