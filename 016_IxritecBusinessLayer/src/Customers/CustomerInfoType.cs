namespace Ixritec.BusinessLayer.Customers
{
    /// <summary>
    /// Integer values are explicit, so existing stored values keep their meaning if members are
    /// reordered.
    /// </summary>
    public enum CustomerInfoType
    {
        Customer = 0,
        OneTimeCustomer = 1,
        /// <summary>
        /// Projected OneTimePartner or Customer, where the data was historized on Secondary device
        /// </summary>
        HistorizedCustomerData = 2,
    }
}
