/*
 * Registers the "PowerProducts" filter type. It yields a CompensatedPowerProductsFilter only when
 * a customer is given, and never a compensation filter.
 */
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
	internal class PowerProductFilterType : ConfigurationProductFilterType
	{
		internal PowerProductFilterType()
			: base("PowerProducts")
		{
		}

		internal override CompensatedProductFilter GetCompensatedFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			CompensatedProductFilter result = null;

			// With customer null the result stays null whatever salesTeam is, so callers must
			// check for null.
			if (customer != null)
            {
				result = new CompensatedPowerProductsFilter(customer, salesTeam);
            }

            return result;
		}

		internal override CompensationProductFilter GetCompensationFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			return null;
		}
	}
}
