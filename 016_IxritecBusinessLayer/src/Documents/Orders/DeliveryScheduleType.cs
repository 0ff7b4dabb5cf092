namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Specifies, whether the order should be initialized with delivery schedule based on customers Delivery Days (and delivery window).
    /// </summary>
    public enum DeliveryScheduleType
    {
        /// <summary>
        /// Orders start without a delivery schedule.
        /// </summary>
        NotUsed,

        /// <summary>
        /// Delivery schedule is set to the Delivery Date. Time is not set.
        /// </summary>
        AnyDate,

        /// <summary>
        /// Delivery schedule is set to the calculated date and time, based on customers Delivery Days (and delivery window).
        /// If not any available delivery date is found in next 31 days (including today), warning is displayed.
        /// In such case, the Delivery Schedule from Delivery Date is used.
        /// </summary>
        BasedOnCustomersDeliveryDays,
    }
}
