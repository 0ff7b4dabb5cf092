/*
 * Carries a customer name and a modification type, both set once by the internal constructor and
 * read-only to other classes.
 */
namespace Ixritec.ApplicationLayer.Customers
{
	public class CustomerModificationProcessedEventArgs
	{
		internal CustomerModificationProcessedEventArgs(string customerName, CustomerModificationType type)
		{
			CustomerName = customerName;
			CustomerModificationType = type;
		}

		public string CustomerName { get; private set; }

		public CustomerModificationType CustomerModificationType { get; private set; }
	}
}
