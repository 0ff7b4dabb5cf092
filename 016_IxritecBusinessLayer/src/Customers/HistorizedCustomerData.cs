/*
 * Read-only snapshot of a customer's four name lines and address fields, exposed through
 * ICustomerInfo with the fixed Type HistorizedCustomerData. The constructor and all setters are
 * internal, so only code in the same assembly can create and fill an instance; outside code can
 * only read it.
 */
using System;

namespace Ixritec.BusinessLayer.Customers
{
    public class HistorizedCustomerData : ICustomerInfo
    {
        internal HistorizedCustomerData()
        {
        }

        public CustomerInfoType Type
        {
            get
            {
                return CustomerInfoType.HistorizedCustomerData;
            }
        }

        public string Name { get; internal set; }

        public string Name2 { get; internal set; }

        public string Name3 { get; internal set; }

        public string Name4 { get; internal set; }

        public string Address1 { get; internal set; }

        public string Address2 { get; internal set; }

        public string City { get; internal set; }

        public string Zip { get; internal set; }

        public string District { get; internal set; }

        public string Country { get; internal set; }

        public string State { get; internal set; }
    }
}
