/*
 * Applies a chosen set of approval payment statuses for statistics to the settings under the
 * outgoing payment status filter type. The offered statuses are passed to the base class.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class OutgoingPaymentStatusStatisticsFilter : StatisticsFilterManyFromManyFilter<ApprovalPaymentStatusForStatistics>
    {
        public OutgoingPaymentStatusStatisticsFilter(IEnumerable<ApprovalPaymentStatusForStatistics> availableValues)
            : base(StatisticsFilterType.OutgoingPaymentStatus, availableValues)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<ApprovalPaymentStatusForStatistics> value)
        {
            // Null is stored as an empty list. One or more statuses make the filter active.
            var values = value?.ToList() ?? new List<ApprovalPaymentStatusForStatistics>();

            var isActive = value != null && values.Count > 0;
            settings.SetApprovalPaymentStatuses(values);
            return isActive;
        }
    }
}
