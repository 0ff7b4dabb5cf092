/*
 * Applies a chosen set of payment method types to the settings under the outgoing payment type
 * filter type. The offered types are given to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Payments;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class OutgoingPaymentTypeStatisticsFilter : StatisticsFilterManyFromManyFilter<PaymentMethodType>
    {
        public OutgoingPaymentTypeStatisticsFilter(IEnumerable<PaymentMethodType> availableValues)
            : base(StatisticsFilterType.OutgoingPaymentType, availableValues)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, IEnumerable<PaymentMethodType> value)
        {
            // Null or an empty selection stores an empty list and reports inactive.
            var values = value?.ToList() ?? new List<PaymentMethodType>();

            var isActive = value != null && values.Count > 0;
            settings.SetPaymentTypes(values);
            return isActive;
        }
    }
}
