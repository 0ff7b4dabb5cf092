/*
 * Product filter type named CustomerListing, producing customer-listing filters for editing and
 * history that depend on the given customer and sales team.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    class ListingProductFilterType : ConfigurationProductFilterType
    {
        internal ListingProductFilterType() : base("CustomerListing") { }

        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter, 
            Customer customer, SalesTeam salesTeam, IEnumerable<Questions.MonitoringQuestion> questions)
        {
            // Without a customer, the list comes back empty rather than null, so callers get no
            // listing filter. The filter parameter and questions are not used.
            List<EditableMonitoringProductFilter> resultEditableFilters = new List<EditableMonitoringProductFilter>();

            if (customer != null)
                resultEditableFilters.Add(new EditableMonitoringCustomerListingProductFilter(customer, salesTeam));

            return resultEditableFilters;
        }

        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter, 
            Customer customer, SalesTeam salesTeam, IEnumerable<Questions.MonitoringQuestion> questions)
        {
            List<HistoricalMonitoringProductFilter> resultHistoricalFilters = new List<HistoricalMonitoringProductFilter>();

            // As in the editable case, a null customer gives an empty list; salesTeam is passed
            // through even when null.
            if (customer != null)
                resultHistoricalFilters.Add(new HistoricalMonitoringCustomerListingProductFilter(customer, salesTeam));

            return resultHistoricalFilters;
        }
    }
}
