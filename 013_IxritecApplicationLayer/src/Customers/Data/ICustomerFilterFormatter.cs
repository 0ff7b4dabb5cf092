namespace Ixritec.ApplicationLayer.Customers.Data
{
    /// <summary>
    /// Supplies the localized display names for the built-in customer filter entries.
    /// </summary>
    public interface ICustomerFilterFormatter
    {
        /// <summary>
        /// Gets the string representation of the 'My Territory' item.
        /// </summary>
        string MyTerritoryFilterName { get; }

        /// <summary>
        /// Gets the string representation of the 'Customers without activities'
        /// where 'Customers' would be something like the plural of the data context name.
        /// </summary>
        string MyTerritoryWithoutActivityBlock { get; }

        /// <summary>
        /// Gets the string representation of the 'My Route' item.
        /// </summary>
        string MyRouteFilterName { get; }
    }
}
