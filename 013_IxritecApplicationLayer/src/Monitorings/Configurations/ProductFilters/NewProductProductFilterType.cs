/*
 * Product filter type named NewProduct, producing one new-product filter for editing and one for
 * history.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    class NewProductProductFilterType : ConfigurationProductFilterType
    {
        internal NewProductProductFilterType() : base("NewProduct") { }

        /// <summary>
        /// None of the parameters are used, so exactly one filter is returned even when customer is
        /// null.
        /// </summary>
        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter, Customer customer,
            SalesTeam salesTeam, IEnumerable<Questions.MonitoringQuestion> questions)
        {
            EditableMonitoringProductFilter filter = new EditableMonitoringNewProductProductFilter();

            return new List<EditableMonitoringProductFilter> { filter };
        }

        /// <summary>
        /// Mirrors the editable case with the historical filter class.
        /// </summary>
        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter, Customer customer,
            SalesTeam salesTeam, IEnumerable<Questions.MonitoringQuestion> questions)
        {
            HistoricalMonitoringProductFilter filter = new HistoricalMonitoringNewProductProductFilter();

            return new List<HistoricalMonitoringProductFilter> { filter };
        }
    }
}
