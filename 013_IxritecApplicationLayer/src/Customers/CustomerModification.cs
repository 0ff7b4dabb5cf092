/*
 * Abstract application-layer base for a single customer modification, passing on the changed
 * field, its field type and the approval flag from the wrapped business-layer modification.
 */
using System;
using BlCustomers = Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
	public abstract class CustomerModification
	{
		readonly BlCustomers.CustomerModification _customerModification;


		protected CustomerModification(BlCustomers.CustomerModification customerModification)
		{
			_customerModification = customerModification;
		}

		public BlCustomers.CustomerField ModifiedField => _customerModification.ModifiedField;

		public BlCustomers.CustomerFieldType Type => _customerModification.Type;

		public bool RequiresApproval => _customerModification.RequiresApproval;

		/// <summary>
		/// Builds a new SalesTeam wrapper on every read, or returns null when the modification has
		/// no sales team.
		/// </summary>
		public SalesTeams.SalesTeam SalesTeam
			=> _customerModification.SalesTeam == null ? null : new SalesTeams.SalesTeam(_customerModification.SalesTeam);
	}
}
