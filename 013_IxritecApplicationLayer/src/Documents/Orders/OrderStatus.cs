namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Enumerates all order statuses. Refer to the respective definition in the platform.
    /// </summary>
    public enum OrderStatus : int
    {
        /// <summary>
        /// This order is new, or has been changed after the last transfer.
        /// </summary>
        Created = 0,

        /// <summary>
        /// This order is for approval by a subsequent territory.
        /// </summary>
        WaitingForApproval,

        /// <summary>
        /// This order has been approved.
        /// </summary>
        Approved,

        /// <summary>
        /// This order has been rejected.
        /// </summary>
        Rejected,

        /// <summary>
        /// This order has been cancelled.
        /// </summary>
        Cancelled,

        /// <summary>
        /// This order has been accepted by the customer.
        /// </summary>
        Accepted,

        /// <summary>
        /// The delivery of the order is complete.
        /// </summary>
        Delivered,

        /// <summary>
        /// The order has been fully shipped.
        /// </summary>
        Shipped
    }
}
