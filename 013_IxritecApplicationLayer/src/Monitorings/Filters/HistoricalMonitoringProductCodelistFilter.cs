/*
 * Provides a single-choice filter over codelist items; the filter type, label, options and apply
 * callback all come from the caller. It adds only the label and the rule that any selected item
 * makes the filter active.
 */
using System;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Monitorings;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class HistoricalMonitoringProductCodelistFilter : HistoricalMonitoringProductOneFromManyFilter<CodelistItem>
    {
        private readonly string _codelistLabel;


        internal HistoricalMonitoringProductCodelistFilter(HistoricalMonitoringProductFilterType  filterType, string codelistLabel,
            IEnumerable<CodelistItem> availableValues,
            Func<MonitoringProductCollectionFilterBuilder, CodelistItem, Task> executeSetFilter) :
            base(filterType, availableValues, GetIsActive, executeSetFilter)
        {
            _codelistLabel = codelistLabel;
        }


        public string CodelistLabel => _codelistLabel;


        internal override bool HasAvailableItems => AvailableValues.Any();


        private static bool GetIsActive(CodelistItem codelistItem)
        {
            // A null Value, which ClearValue sets, leaves the filter inactive, so SetFilter skips
            // it.
            return codelistItem != null;
        }
    }
}
