/*
 * Wraps a text-type customer modification and passes its old and new strings through unchanged on
 * each read; unlike CustomerModificationProperty, it does not turn empty strings into null.
 */
using BlCustomers = Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
	public class CustomerModificationOfTypeText : CustomerModification
	{
		readonly BlCustomers.CustomerModificationOfTypeText _customerModificationOfTypeText;

		public CustomerModificationOfTypeText(BlCustomers.CustomerModificationOfTypeText customerModificationOfTypeText) : base(customerModificationOfTypeText)
		{
			_customerModificationOfTypeText = customerModificationOfTypeText;
		}

		public string OldValue => _customerModificationOfTypeText.OldValue;

		public string NewValue => _customerModificationOfTypeText.NewValue;
	}
}
