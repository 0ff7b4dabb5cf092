/*
 * Product filter type named PowerProducts, producing power-product filters for editing and history
 * for a given customer and sales team.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    class PowerProductFilterType : ConfigurationProductFilterType
    {
        internal PowerProductFilterType() : base("PowerProducts") { }

        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter, Customer customer, 
            SalesTeam salesTeam, IEnumerable<Questions.MonitoringQuestion> questions)
        {
            // The list is typed to the concrete filter class and returned as an IEnumerable of the
            // base type, which IEnumerable covariance allows.
            List<EditableMonitoringPowerProductsFilter> resultEditableFilters = new List<EditableMonitoringPowerProductsFilter>();

            // A null customer yields an empty sequence; the filter parameter and questions are
            // ignored.
            if (customer != null)
                resultEditableFilters.Add(new EditableMonitoringPowerProductsFilter(customer, salesTeam));

            return resultEditableFilters;
        }

        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter, Customer customer,
            SalesTeam salesTeam, IEnumerable<Questions.MonitoringQuestion> questions)
        {
            List<HistoricalMonitoringProductFilter> resultHistoricalFilters = new List<HistoricalMonitoringProductFilter>();

            // As in the editable case, no customer means no filter.
            if (customer != null)
                resultHistoricalFilters.Add(new HistoricalMonitoringPowerProductsFilter(customer, salesTeam));

            return resultHistoricalFilters;
        }
    }
}
