using BlCustomers = Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
	/// <summary>
	/// Sales team assignment modification of a customer modification request.
	/// </summary>
	public class CustomerToSalesTeamAssignment : CustomerModification
	{
		public CustomerToSalesTeamAssignment(BlCustomers.CustomerToSalesTeamAssignment customerToSalesTeamAssignment) : base(customerToSalesTeamAssignment)
		{
		}
	}
}
