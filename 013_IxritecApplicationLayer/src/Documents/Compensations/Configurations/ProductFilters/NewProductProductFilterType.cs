/*
 * Registers the "NewProduct" filter type. Its compensated filter is a
 * CompensatedNewProductProductFilter built from the customer and sales team, and it returns no
 * compensation filter.
 */
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
	internal class NewProductProductFilterType : ConfigurationProductFilterType
	{
		internal NewProductProductFilterType()
			: base("NewProduct")
		{
		}

		internal override CompensatedProductFilter GetCompensatedFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			// Built even when customer is null, since no check is made here.
			return new CompensatedNewProductProductFilter(customer, salesTeam);
		}

		internal override CompensationProductFilter GetCompensationFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			return null;
		}
	}
}
