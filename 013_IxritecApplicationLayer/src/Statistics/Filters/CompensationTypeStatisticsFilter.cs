/*
 * Applies a chosen set of compensation type codelist items to statistics filter settings. The base
 * class receives the filter type and the items offered for selection.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class CompensationTypeStatisticsFilter : StatisticsFilterManyFromManyFilter<CodelistItem>
    {
        internal CompensationTypeStatisticsFilter(IEnumerable<CodelistItem> availableValues)
            : base(StatisticsFilterType.CompensationType, availableValues)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<CodelistItem> value)
        {
            // Null is stored as an empty list and reported inactive, and so is an empty selection.
            var values = value?.ToList() ?? new List<CodelistItem>();

            var isActive = value != null && values.Count > 0;
            settings.SetCompensationTypes(values);
            return isActive;
        }
    }
}
