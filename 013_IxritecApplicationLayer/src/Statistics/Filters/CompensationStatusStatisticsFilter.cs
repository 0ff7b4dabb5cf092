/*
 * Applies a chosen set of compensation statuses to statistics filter settings. The base class
 * receives the filter type and the statuses offered for selection.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Documents.Compensations;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class CompensationStatusStatisticsFilter : StatisticsFilterManyFromManyFilter<CompensationStatus>
    {
        internal CompensationStatusStatisticsFilter(IEnumerable<CompensationStatus> availableValues)
            : base(StatisticsFilterType.CompensationStatus, availableValues)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<CompensationStatus> value)
        {
            // Null turns into an empty list for the settings. Any selection of one or more
            // statuses marks the filter active.
            var values = value?.ToList() ?? new List<CompensationStatus>();

            var isActive = value != null && values.Count > 0;
            settings.SetCompensationStatuses(values);
            return isActive;
        }
    }
}
