/*
 * Holds a location taken from a customer: a customer reference plus its own copy of the name and
 * address, read through ILocationInfo.
 */
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Cars
{
    public class LocationInfoCustomer : ILocationInfo
    {
	    /// <summary>
	    /// Copies the address from the customer when constructed; a null customer throws a
	    /// NullReferenceException here.
	    /// </summary>
	    public LocationInfoCustomer(Customer customer)
	    {
		    Customer = customer;
		    Name = Customer.Name;
		    Address1 = Customer.Address1;
		    Address2 = Customer.Address2;
		    City = Customer.City;
		    Zip = Customer.Zip;
		    State = Customer.State;
	    }

		/// <summary>
		/// Takes the stored address values as they are and accepts a null customer, so the stored
		/// address is kept even when no customer is given.
		/// </summary>
		internal LocationInfoCustomer(Customer customer, string name, string address1, string address2, string city,
            string state, string zip)
        {
            Customer = customer;
            Name = name;
            Address1 = address1;
            Address2 = address2;
            City = city;
            Zip = zip;
            State = state;
        }

        public LocationInfoType Type => LocationInfoType.Customer;

        public Customer Customer { get; }

        public string Name { get; private set; }

        public string Address1 { get; private set; }

        public string Address2 { get; private set; }

        public string City { get; private set; }

        public string Zip { get; private set; }

        public string State { get; private set; }
    }
}
