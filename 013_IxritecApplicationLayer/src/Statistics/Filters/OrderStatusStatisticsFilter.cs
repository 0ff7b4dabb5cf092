/*
 * Applies a chosen set of order statuses to statistics filter settings. The base class receives
 * the filter type and the statuses to offer.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class OrderStatusStatisticsFilter : StatisticsFilterManyFromManyFilter<OrderStatus>
    {
        public OrderStatusStatisticsFilter(IEnumerable<OrderStatus> availableValues)
            : base(StatisticsFilterType.OrderStatus, availableValues)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<OrderStatus> value)
        {
            // A null selection is stored as an empty list. The filter is active when at least one
            // status is chosen.
            var values = value?.ToList() ?? new List<OrderStatus>();

            var isActive = value != null && values.Count > 0;
            settings.SetOrderStatuses(values);
            return isActive;
        }
    }
}
