namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Read-through wrapper over a business-layer mail notification recipient. Name, Email and
    /// IsReadOnly come straight from the wrapped object.
    /// </summary>
    public class OrderMailNotificationRecipient
    {
        private readonly BusinessLayer.Documents.Orders.OrderMailNotificationRecipient _orderMailNotificationRecipient;

        internal OrderMailNotificationRecipient(BusinessLayer.Documents.Orders.OrderMailNotificationRecipient orderMailNotificationRecipient)
        {
            _orderMailNotificationRecipient = orderMailNotificationRecipient;
        }

        public string Name => _orderMailNotificationRecipient.Name;

        public string Email => _orderMailNotificationRecipient.Email;

        public bool IsReadOnly => _orderMailNotificationRecipient.IsReadOnly;

        /// <summary>
        /// Gives internal code the wrapped instance itself, so it can be handed back to the
        /// business layer.
        /// </summary>
        internal BusinessLayer.Documents.Orders.OrderMailNotificationRecipient BlOrderMailNotificationRecipient => _orderMailNotificationRecipient;
    }
}
