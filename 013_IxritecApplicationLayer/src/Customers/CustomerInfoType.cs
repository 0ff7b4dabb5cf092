namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Customer is the default. A historized customer has been deleted and keeps only some data, so
    /// its operations are limited.
    /// </summary>
    public enum CustomerInfoType
    {
        /// <summary>
        /// Default value. Represents the standard states and available operations for a customer.
        /// </summary>
        Customer,

        /// <summary>
        /// Represents the states and available operations for a one-time customer.
        /// </summary>
        OneTimeCustomer,

        /// <summary>
        /// Represents the states and available operations for a customer that has been deleted. 
        /// Only certain data is available (name, address, etc.)
        /// </summary>
        HistorizedCustomerData
    }
}
