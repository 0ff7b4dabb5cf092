/*
 * Applies a chosen set of booking sheet definition types to statistics filter settings. The base
 * class receives the filter type and the types offered for selection.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.BookingSheets.Definition;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class BookingSheetOrderTypeStatisticsFilter : StatisticsFilterManyFromManyFilter<BookingSheetType>
    {
        internal BookingSheetOrderTypeStatisticsFilter(IEnumerable<BookingSheetType> availableValues)
            : base(StatisticsFilterType.BookingSheetOrderType, availableValues)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<BookingSheetType> value)
        {
            // Null is replaced by an empty list before it is stored. The filter counts as active
            // only when one or more types are chosen.
            var values = value?.ToList() ?? new List<BookingSheetType>();

            var isActive = value != null && values.Count > 0;
            settings.SetBookingSheetDefinitionTypes(values);
            return isActive;
        }
    }
}
