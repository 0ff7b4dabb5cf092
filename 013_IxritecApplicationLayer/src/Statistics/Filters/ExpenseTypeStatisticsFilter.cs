/*
 * Applies a chosen set of expense type codelist items to statistics filter settings. The base
 * class receives the filter type and the items offered for selection.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class ExpenseTypeStatisticsFilter : StatisticsFilterManyFromManyFilter<CodelistItem>
    {
        public ExpenseTypeStatisticsFilter(IEnumerable<CodelistItem> availableValues)
            : base(StatisticsFilterType.ExpenseType, availableValues)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<CodelistItem> value)
        {
            // Null or empty input stores an empty list and returns inactive.
            var values = value?.ToList() ?? new List<CodelistItem>();

            var isActive = value != null && values.Count > 0;
            settings.SetExpenseTypes(values);
            return isActive;
        }
    }
}
