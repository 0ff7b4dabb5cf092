/*
 * Serves pages of payer customers from a business-layer customer collection that is already
 * loaded, wrapping each requested entry on the custom task scheduler.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using BlCustomerCollection = Ixritec.BusinessLayer.Customers.CustomerCollection;

namespace Ixritec.ApplicationLayer.Payments
{
    public class PayersPresenter
    {
        private readonly BlCustomerCollection _loadedCustomerCollection;
        private readonly int _count;
        internal PayersPresenter(BlCustomerCollection loadedCustomerCollection)
        {
            _loadedCustomerCollection = loadedCustomerCollection;
            // Count is read once here, so Count reports the size the collection had at
            // construction.
            _count = _loadedCustomerCollection.Count;
        }

        public int Count => _count;

        public async Task<CollectionPresenter<Customer>> GetCustomersAsync(int startIndex, int length)
        {
            // Unlike Count, the bound used for paging is read again on each call.
            var collectionCount = _loadedCustomerCollection.Count;

            var customers = new List<Customer>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Stops at whichever limit comes first. With startIndex 8, length 5 and 10
                // customers, only indices 8 and 9 are returned. A length of 0, or a start past the
                // end, gives an empty presenter.
                for (var i = startIndex; i < startIndex + length && i < collectionCount; i++)
                {
                    customers.Add(new Customer(_loadedCustomerCollection.GetCustomer(i)));
                }
            });

            return new CollectionPresenter<Customer>(customers);
        }
    }
}
