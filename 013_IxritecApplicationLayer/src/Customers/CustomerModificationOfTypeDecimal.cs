/*
 * Wraps a decimal-type customer modification, reading the nullable old and new values straight
 * from the business-layer object on every access, with null meaning no value on that side.
 */
using BlCustomers = Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
	public class CustomerModificationOfTypeDecimal : CustomerModification
	{
		readonly BlCustomers.CustomerModificationOfTypeDecimal _customerModificationOfTypeDecimal;

		public CustomerModificationOfTypeDecimal(BlCustomers.CustomerModificationOfTypeDecimal customerModificationOfTypeDecimal) : base(customerModificationOfTypeDecimal)
		{
			_customerModificationOfTypeDecimal = customerModificationOfTypeDecimal;
		}

		public decimal? OldValue => _customerModificationOfTypeDecimal.OldValue;

		public decimal? NewValue => _customerModificationOfTypeDecimal.NewValue;
	}
}
