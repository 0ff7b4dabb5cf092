/*
 * Product filter type named Highlighted, producing one highlighted-product filter for editing and
 * one for history.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    class HighlightedProductFilterType : ConfigurationProductFilterType
    {
        internal HighlightedProductFilterType() : base("Highlighted") { }

        /// <summary>
        /// All parameters are ignored, so the same single filter is produced even for a null
        /// customer or sales team.
        /// </summary>
        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter, Customer customer, 
            SalesTeam salesTeam, IEnumerable<Questions.MonitoringQuestion> questions)
        {
            EditableMonitoringProductFilter filter = new EditableMonitoringHighlightedProductFilter();

            return new List<EditableMonitoringProductFilter> { filter };
        }

        /// <summary>
        /// Mirrors the editable case with the historical filter class.
        /// </summary>
        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter, Customer customer,
            SalesTeam salesTeam, IEnumerable<Questions.MonitoringQuestion> questions)
        {
            HistoricalMonitoringProductFilter filter = new HistoricalMonitoringHighlightedProductFilter();

            return new List<HistoricalMonitoringProductFilter> { filter };
        }
    }
}
