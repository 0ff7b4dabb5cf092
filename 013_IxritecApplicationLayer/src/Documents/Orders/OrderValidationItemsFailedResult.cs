/*
 * Validation result reporting that one or more order items failed, carrying the result type and
 * the number of affected items.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderValidationItemsFailedResult : OrderValidationResult<OrderValidationFailure>
    {
        internal OrderValidationItemsFailedResult(ValidationResultType type, int count)
            : base(type, OrderValidationFailure.OneOrMoreOrderItemValidationsFailed)
        {
            Type = type;
            ItemCount = count;
        }

        public int ItemCount { get; }
    }
}
