/*
 * Filter type registered under the name "Returnables". For the compensated side it returns a
 * returnables filter and ignores the parameter, customer and sales team. For the compensation side
 * it returns null, so callers get no compensation filter from this type.
 */
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
    internal class ReturnablesProductFilterType : ConfigurationProductFilterType
    {
        internal ReturnablesProductFilterType() : base("Returnables")
        {
        }

        internal override CompensatedProductFilter GetCompensatedFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
        {
            return new CompensatedReturnablesProductFilter();
        }

        internal override CompensationProductFilter GetCompensationFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
        {
            return null;
        }
    }
}
