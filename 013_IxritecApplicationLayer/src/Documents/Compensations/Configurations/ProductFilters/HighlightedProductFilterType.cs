/*
 * Registers the "Highlighted" filter type. On the compensated side it always builds a
 * CompensatedHighlightedProductFilter from the given customer and sales team, and it offers no
 * compensation filter.
 */
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
	internal class HighlightedProductFilterType : ConfigurationProductFilterType
	{
		internal HighlightedProductFilterType()
			: base("Highlighted")
		{
		}

		internal override CompensatedProductFilter GetCompensatedFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			// Unlike the Listing and Power types, this does not check customer for null.
			return new CompensatedHighlightedProductFilter(customer, salesTeam);
		}

		internal override CompensationProductFilter GetCompensationFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			return null;
		}
	}
}
