/*
 * Wraps a loaded business-layer customer collection and hands out application-layer Customer
 * wrappers, either in pages or one by one by id. Paging runs inside CustomTaskScheduler.Schedule
 * and keeps every wrapper it builds in a shared list matched by CustomerInternalId, so repeated
 * pages return the same Customer instances. The single lookups check that list first; otherwise
 * they build a fresh wrapper from the collection without adding it to the list. They return null
 * when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlCustomers = Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
	public class CustomerListPresenter
	{
		readonly BlCustomers.CustomerCollection _loadedCustomerCollection;
		/// <summary>
		/// Snapshot of the collection size taken at construction; paging reads the live Count
		/// instead.
		/// </summary>
		readonly int _count;
		readonly List<Customer> _customers;

		internal CustomerListPresenter(BlCustomers.CustomerCollection loadedCustomerCollection)
		{
			_loadedCustomerCollection = loadedCustomerCollection;
			_count = _loadedCustomerCollection.Count;
			_customers = new List<Customer>();
		}

		public int Count => _count;

		public async Task<CollectionPresenter<Customer>> GetCustomersAsync(int startIndex, int length)
		{
			if (startIndex < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(startIndex));
			}

			var customers = new List<Customer>();

			await CustomTaskScheduler.Schedule(() =>
			{
				var count = _loadedCustomerCollection.Count;

				// The range is clamped to the live count, and a zero or negative length gives an
				// empty page; for example count 25, startIndex 20, length 10 visits indexes 20 to
				// 24 and returns five customers.
				for (var i = startIndex; i < startIndex + length && i < count; i++)
				{
					var blCustomer = _loadedCustomerCollection.GetCustomer(i);

					var customer = _customers.FirstOrDefault(x => x.CustomerInternalId == blCustomer.CustomerInternalId);

					if (customer == null)
					{
						customer = new Customer(blCustomer);
						_customers.Add(customer);
					}

					customers.Add(customer);
				}
			});

			return new CollectionPresenter<Customer>(customers);
		}

		public async Task<Customer> GetCustomerAsync(int customerInternalId)
		{
			var result = _customers?.FirstOrDefault(x => x.CustomerInternalId == customerInternalId);

			if (result == null)
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					var blCustomer = _loadedCustomerCollection.GetCustomerByInternalId(customerInternalId);

					if (blCustomer != null)
					{
						result = new Customer(blCustomer);
					}
				});
			}

			return result;
		}

		internal async Task<Customer> GetCustomerAsync(string customerRealId)
		{
			var result = _customers?.FirstOrDefault(x => x.Id == customerRealId);

			if (result == null)
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					var blCustomer = _loadedCustomerCollection.FirstOrDefault(x => x.Id == customerRealId);

					if (blCustomer != null)
					{
						result = new Customer(blCustomer);
					}
				});
			}

			return result;
		}
	}
}
