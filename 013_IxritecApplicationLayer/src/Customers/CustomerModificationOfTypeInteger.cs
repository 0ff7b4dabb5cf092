/*
 * Integer form of the typed modifications: both nullable values pass straight through from the
 * wrapped business-layer modification on every read, and null stands for an absent value.
 */
using BlCustomers = Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
	public class CustomerModificationOfTypeInteger : CustomerModification
	{
		readonly BlCustomers.CustomerModificationOfTypeInteger _customerModificationOfTypeInteger;

		public CustomerModificationOfTypeInteger(BlCustomers.CustomerModificationOfTypeInteger customerModificationOfTypeInteger) : base(customerModificationOfTypeInteger)
		{
			_customerModificationOfTypeInteger = customerModificationOfTypeInteger;
		}

		public int? OldValue => _customerModificationOfTypeInteger.OldValue;

		public int? NewValue => _customerModificationOfTypeInteger.NewValue;
	}
}
