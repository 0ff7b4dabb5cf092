/*
 * Turns a business-layer customer info into its application-layer wrapper by checking Type and
 * casting to the matching concrete business-layer class. Three kinds are handled: customer,
 * one-time customer and historized customer data.
 */
using BlCustomerInfoType = Ixritec.BusinessLayer.Customers.CustomerInfoType;
using BlCustomer = Ixritec.BusinessLayer.Customers.Customer;
using BlCustomerInfo = Ixritec.BusinessLayer.Customers.ICustomerInfo;
using BlOneTimeCustomer = Ixritec.BusinessLayer.Customers.OneTimeCustomer;
using BlHistorizedCustomerData = Ixritec.BusinessLayer.Customers.HistorizedCustomerData;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    internal class CustomerInfoConverter
    {
        private readonly BlCustomerInfo _blCustomerInfo;

        internal CustomerInfoConverter(BlCustomerInfo customerInfo)
        {
            _blCustomerInfo = customerInfo;
        }

        /// <summary>
        /// Returns null when the wrapped info is null or its Type is none of the three handled
        /// kinds; a Type that does not match the object's real class makes the cast throw.
        /// </summary>
        internal ICustomerInfo ToAlCustomerInfo()
        {
            ICustomerInfo customerInfo = null;

            if (_blCustomerInfo != null)
            {
                if (_blCustomerInfo.Type == BlCustomerInfoType.Customer)
                {
                    customerInfo = new Customer((BlCustomer)_blCustomerInfo);
                }
                else if (_blCustomerInfo.Type == BlCustomerInfoType.OneTimeCustomer)
                {
                    customerInfo = new OneTimeCustomer((BlOneTimeCustomer)_blCustomerInfo);
                }
                else if (_blCustomerInfo.Type == BlCustomerInfoType.HistorizedCustomerData)
                {
                    customerInfo = new HistorizedCustomerData((BlHistorizedCustomerData)_blCustomerInfo);
                }
            }

            return customerInfo;
        }
    }
}
