/*
 * Presents a customer as a location info of type Customer. Name and address fields are read from a
 * business-layer location-info object, and an application-layer Customer is kept alongside it.
 */
using Ixritec.ApplicationLayer.Customers;
using BlCustomer = Ixritec.BusinessLayer.Cars.LocationInfoCustomer;

namespace Ixritec.ApplicationLayer.Journeys
{
    public class CustomerLocationInfo : ILocationInfo
    {
        #region Fields

        private readonly BlCustomer _locationInfoCustomer;


        #endregion Fields

        #region Constructors 2

        /// <summary>
        /// Builds a new business-layer location info from the customer's business-layer object and
        /// keeps the given customer as is; the customer must not be null, since its BlCustomer is
        /// read.
        /// </summary>
        public CustomerLocationInfo(Customer customer)
        {
            _locationInfoCustomer = new BlCustomer(customer.BlCustomer);
            Customer = customer;
        }

        internal CustomerLocationInfo(BlCustomer locationInfoCustomer)
        {
            _locationInfoCustomer = locationInfoCustomer;

            // Customer stays null when the business-layer object has no customer, so callers must
            // check it before use.
            if (locationInfoCustomer.Customer != null)
            {
                Customer = new Customer(locationInfoCustomer.Customer);
            }
        }


        #endregion Constructors

        #region Properties

        public LocationInfoType Type => LocationInfoType.Customer;

        public Customer Customer { get; }

        public string Name => _locationInfoCustomer.Name;

        public string Address1 => _locationInfoCustomer.Address1;

        public string Address2 => _locationInfoCustomer.Address2;

        public string City => _locationInfoCustomer.City;

        public string Zip => _locationInfoCustomer.Zip;

        public string State => _locationInfoCustomer.State;

        internal BlCustomer BlLocationInfoCustomer => _locationInfoCustomer;


        #endregion Properties

    }
}
