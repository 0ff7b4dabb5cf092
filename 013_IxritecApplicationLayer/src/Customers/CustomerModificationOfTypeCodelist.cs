/*
 * Wraps a codelist-type customer modification and turns its old and new business-layer values into
 * CodelistItem wrappers on request. Both getters do the conversion inside
 * CustomTaskScheduler.Schedule, build a new wrapper on every call and return null when that value
 * is absent.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using BlCustomers = Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
	public class CustomerModificationOfTypeCodelist : CustomerModification
	{
		readonly BlCustomers.CustomerModificationOfTypeCodelist _customerModificationOfTypeCodelist;

		internal CustomerModificationOfTypeCodelist(BlCustomers.CustomerModificationOfTypeCodelist customerModificationOfTypeCodelist) : base(customerModificationOfTypeCodelist)
		{
			_customerModificationOfTypeCodelist = customerModificationOfTypeCodelist;
		}

		public async Task<Codelists.CodelistItem> GetOldValueAsync()
		{
			Codelists.CodelistItem result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				// A null old value leaves result null instead of wrapping null.
				if (_customerModificationOfTypeCodelist.OldValue != null)
				{
					result = new Codelists.CodelistItem(_customerModificationOfTypeCodelist.OldValue);
				}
			});

			return result;
		}

		public async Task<Codelists.CodelistItem> GetNewValueAsync()
		{
			Codelists.CodelistItem result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				if (_customerModificationOfTypeCodelist.NewValue != null)
				{
					result = new Codelists.CodelistItem(_customerModificationOfTypeCodelist.NewValue);
				}
			});

			return result;
		}
	}
}
