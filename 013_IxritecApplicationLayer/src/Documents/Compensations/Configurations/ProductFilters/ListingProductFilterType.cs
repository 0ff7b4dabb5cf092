/*
 * Registers the "CustomerListing" filter type. Its compensated filter needs a customer, and it
 * never offers a compensation filter.
 */
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
	internal class ListingProductFilterType : ConfigurationProductFilterType
	{
		internal ListingProductFilterType()
			: base("CustomerListing")
		{
		}

		internal override CompensatedProductFilter GetCompensatedFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			CompensatedProductFilter result = null;

			// When customer is null the method returns null. salesTeam is passed on as given, even
			// if it is null.
			if (customer != null)
            {
				result = new CompensatedCustomerListingProductFilter(customer, salesTeam);
            }

            return result;
		}

		internal override CompensationProductFilter GetCompensationFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			return null;
		}
	}
}
