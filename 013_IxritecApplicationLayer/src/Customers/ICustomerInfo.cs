namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Read-only postal and identity view of a customer, used for the bill-to, payer and ship-to
    /// parties of an order.
    /// </summary>
    public interface ICustomerInfo
    {
        /// <summary>
        /// Gets the unique customer identifier.
        /// </summary>
        int UniqueIdentifier { get; }

        /// <summary>
        /// Gets the way a customer was visited (standard, interim, prospect).
        /// </summary>
        CustomerInfoType Type { get; }

        /// <summary>
        /// Gets the customer name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the customer name line 2.
        /// </summary>
        string Name2 { get; }

        /// <summary>
        /// Gets the customer name line 3.
        /// </summary>
        string Name3 { get; }

        /// <summary>
        /// Gets the customer name line 4.
        /// </summary>
        string Name4 { get; }

        /// <summary>
        /// Gets the customer address, line 1.
        /// </summary>
        string Address1 { get; }

        /// <summary>
        /// Gets the customer address, line 2.
        /// </summary>
        string Address2 { get; }

        /// <summary>
        /// Gets the customer city.
        /// </summary>
        string City { get; }

        /// <summary>
        /// Gets the customer zip code.
        /// </summary>
        string Zip { get; }

        /// <summary>
        /// Gets the customer district code.
        /// </summary>
        string District { get; }

        /// <summary>
        /// Gets the customer country code.
        /// </summary>
        string Country { get; }

        /// <summary>
        /// Gets the customer state or province.
        /// </summary>
        string State { get; }
    }
}
