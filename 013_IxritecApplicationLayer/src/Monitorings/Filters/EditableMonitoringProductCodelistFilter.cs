/*
 * Provides a general one-from-many filter over codelist items. The caller supplies the filter
 * type, the label, the values and the apply step, so one class can serve several codelist-based
 * filters. A null selection leaves the filter inactive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringProductCodelistFilter : EditableMonitoringProductOneFromManyFilter<CodelistItem>
    {
        private readonly string _codelistLabel;
        internal EditableMonitoringProductCodelistFilter(EditableMonitoringProductFilterType filterType, string codelistLabel, IEnumerable<CodelistItem> availableValues,
            System.Func<MonitoringProductCollectionFilterBuilder, CodelistItem, Task> executeSetFilter) : base(filterType, availableValues, GetIsActive, executeSetFilter)
        {
            _codelistLabel = codelistLabel;
        }

        /// <summary>
        /// This is the caller-supplied label, shown alongside the filter.
        /// </summary>
        public string CodelistLabel => _codelistLabel;

        /// <summary>
        /// False when the supplied codelist has no items.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();

        private static bool GetIsActive(CodelistItem codelistItem)
        {
            return codelistItem != null;
        }
    }
}
