/*
 * Applies a chosen set of booking sheet order statuses to statistics filter settings. The base
 * class receives the filter type and the statuses offered for selection.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.BookingSheets.Order;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class BookingSheetOrderStatusStatisticsFilter : StatisticsFilterManyFromManyFilter<BookingSheetOrderStatus>
    {
        internal BookingSheetOrderStatusStatisticsFilter(IEnumerable<BookingSheetOrderStatus> availableValues)
            : base(StatisticsFilterType.BookingSheetOrderStatus, availableValues)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<BookingSheetOrderStatus> value)
        {
            // Null becomes an empty list, so the settings always get a list. Null or empty input
            // reports the filter as inactive.
            var values = value?.ToList() ?? new List<BookingSheetOrderStatus>();

            var isActive = value != null && values.Count > 0;
            settings.SetBookingSheetOrderStatuses(values);
            return isActive;
        }
    }
}
