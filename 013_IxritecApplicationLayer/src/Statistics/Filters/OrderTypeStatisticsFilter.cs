/*
 * Applies a chosen set of order type codelist items to statistics filter settings. The filter type
 * and the offered items are passed to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class OrderTypeStatisticsFilter : StatisticsFilterManyFromManyFilter<CodelistItem>
    {
        public OrderTypeStatisticsFilter(IEnumerable<CodelistItem> availableValues)
            : base(StatisticsFilterType.OrderType, availableValues)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<CodelistItem> value)
        {
            // Null becomes an empty list, and an empty result leaves the filter inactive.
            var values = value?.ToList() ?? new List<CodelistItem>();

            var isActive = value != null && values.Count > 0;
            settings.SetOrderTypes(values);
            return isActive;
        }
    }
}
